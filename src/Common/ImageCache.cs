/*
 * Attached properties that load an Image from a URI through an isolated-storage cache. Setting
 * UriSource runs OnUriSourceChanged, which looks for a file named by the URI's hash under
 * Constants.ImageDir and shows it at once, or else queues a low-priority download that turns GIF
 * data into JPEG, saves it under that name and shows it on the dispatcher. Each outcome ends in
 * the OnImageOpened or OnImageFailed callback stored on the same Image, and exceptions thrown by
 * those callbacks are swallowed.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NORROVIO.ScoreCenter.Common.Extensions;
using NORROVIO.ScoreCenter.Services;
using ImageTools.IO.Gif;
using ImageTools.IO.Jpeg;

namespace NORROVIO.ScoreCenter.Common
{
    /// <summary>
    /// Lets the programmer asynchronously loads an image with feedback without blocking,
    /// and persists it to IsolatedStorage, so it can be loaded offline afterwards.
    /// 
    /// Usage:   
    ///        local:ImageCache.OnImageOpened="RemoveBusyIndicator"
    ///        local:ImageCache.OnImageFailed="ShowMissingImagePlaceholder"
    ///        local:ImageCache.UriSource="{Binding YOUR_BINDING}"
    /// </summary>
    public class ImageCache
    {
        /// <summary>
        /// Each Image carries its own callbacks; with none set, results go unreported.
        /// </summary>
        public static readonly DependencyProperty OnImageOpenedProperty
           = DependencyProperty.RegisterAttached("OnImageOpened", typeof(Action<Image>), typeof(ImageCache), new PropertyMetadata(null));

        public static readonly DependencyProperty OnImageFailedProperty
            = DependencyProperty.RegisterAttached("OnImageFailed", typeof(Action<Image>), typeof(ImageCache), new PropertyMetadata(null));

        /// <summary>
        /// Only this property has a change handler, and the callbacks are read when a result is
        /// reported, so they should be set before UriSource because a cached image reports
        /// synchronously.
        /// </summary>
        public static readonly DependencyProperty UriSourceProperty
            = DependencyProperty.RegisterAttached("UriSource", typeof(Uri), typeof(ImageCache), new PropertyMetadata(OnUriSourceChanged));

        public static Action<Image> GetOnImageOpened(Image obj)
        {
            return (Action<Image>)obj.GetValue(OnImageOpenedProperty);
        }

        public static void SetOnImageOpened(Image obj, Action<Image> value)
        {
            obj.SetValue(OnImageOpenedProperty, value);
        }

        public static Action<Image> GetOnImageFailed(Image obj)
        {
            return (Action<Image>)obj.GetValue(OnImageFailedProperty);
        }

        public static void SetOnImageFailed(Image obj, Action<Image> value)
        {
            obj.SetValue(OnImageFailedProperty, value);
        }

        public static Uri GetUriSource(Image obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            return (Uri)obj.GetValue(UriSourceProperty);
        }

        public static void SetUriSource(Image obj, Uri value)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            obj.SetValue(UriSourceProperty, value);
        }

        private static void OnUriSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)o;
            Uri url = (Uri)e.NewValue;

            // Clearing the URI empties the image and counts as success, raising the opened
            // callback rather than the failed one.
            if (url == null)
            {
                image.Source = null;
                DoOpenedCallback(image);
                return;
            }

            try
            {
                // The hash string is the cache file name, so the same URI maps to the same file
                // and later loads take the cached branch without a download.
                string filename = url.GetHash();

                using (Stream cachedImage = IsolatedStorageFile.GetUserStoreForApplication().ReadStream(Constants.ImageDir, filename))
                {
                    // A null stream is taken to mean there is no cached copy.
                    if (cachedImage == null)
                    {
                        // Create a web request to download the image from the specified url
                        WebRequestService.Current.QueueLowPriorityRequest(url, false, response =>
                        {
                            if (response.HasError)
                            {
                                Deployment.Current.Dispatcher.BeginInvoke(() => DoFailedCallback(image));
                                return;
                            }

                            // GIF data is converted before saving, so the cache holds JPEG bytes
                            // and the cached branch never has to decode a GIF.
                            Stream imageStream = IsGifStream(url, response.ResponseStream) ? DecodeGifImage(response.ResponseStream) : response.ResponseStream;
                            
                            IsolatedStorageFile.GetUserStoreForApplication().SaveStream(Constants.ImageDir, filename, imageStream);
                            // Saving read the stream to its end; the bitmap reads it again from the start.
                            imageStream.Seek(0, SeekOrigin.Begin);

                            // The download callback may run off the UI thread, and BitmapImage and
                            // Image.Source may only be touched on the dispatcher. Data that can't
                            // be decoded raises the failed callback there.
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                try
                                {
                                    BitmapImage bitmap = new BitmapImage();
                                    bitmap.SetSource(imageStream);
                                    image.Source = bitmap;
                                }
                                catch (Exception)
                                {
                                    DoFailedCallback(image);
                                    return;
                                }

                                DoOpenedCallback(image);
                            });
                        });
                    }
                    else
                    {
                        // Set BitmapImage as image source
                        BitmapImage bitmap = new BitmapImage();
                        // Runs synchronously on the thread that set UriSource, so the opened
                        // callback fires before the setter returns.
                        bitmap.SetSource(cachedImage);
                        image.Source = bitmap;
                        DoOpenedCallback(image);
                    }
                }
            }
            catch (Exception)
            {
                // Failures in the synchronous part, such as reading the cache or decoding a cached
                // file, end here as the failed callback.
                DoFailedCallback(image);
            }
        }

        /// <summary>
        /// A ".gif" suffix alone decides (case-sensitive, so ".GIF" falls through); otherwise the
        /// first three bytes are compared with the ASCII "GIF" signature and the stream is rewound,
        /// which needs a seekable stream.
        /// </summary>
        static bool IsGifStream(Uri url, Stream stream)
        {
            if (url.OriginalString.EndsWith(".gif"))
                return true;

            int b1 = stream.ReadByte();
            int b2 = stream.ReadByte();
            int b3 = stream.ReadByte();
            stream.Seek(0, SeekOrigin.Begin);
            return b1 == 'G' && b2 == 'I' && b3 == 'F';
        }

        /// <summary>
        /// Decodes the GIF with ImageTools and re-encodes it as JPEG into a new MemoryStream
        /// rewound to position 0 for saving; any error yields an empty stream, which is then saved
        /// and given to the bitmap in place of the image.
        /// </summary>
        static Stream DecodeGifImage(Stream imageStream)
        {
            try
            {
                GifDecoder decoder = new GifDecoder();
                ImageTools.Image image = new ImageTools.Image();
                decoder.Decode(image, imageStream);
                JpegEncoder encoder = new JpegEncoder();
                MemoryStream stream = new MemoryStream();
                encoder.Encode(image, stream);
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
            catch (Exception)
            {
                return new MemoryStream();
            }
        }

        /// <summary>
        /// Swallowing handler exceptions matters in the cached branch, where this call sits inside
        /// OnUriSourceChanged's try: a throwing opened handler would otherwise also raise the
        /// failed callback.
        /// </summary>
        static void DoOpenedCallback(Image image)
        {
            Action<Image> opened = GetOnImageOpened(image);
            if (opened != null)
            {
                try
                {
                    opened(image);
                }
                catch (Exception)
                {
                }
            }
        }

        static void DoFailedCallback(Image image)
        {
            Action<Image> failed = GetOnImageFailed(image);
            if (failed != null)
            {
                try
                {
                    failed(image);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NORROVIO.ScoreCenter.Services;
using ImageTools.IO.Gif;
using ImageTools.IO.Jpeg;

namespace NORROVIO.ScoreCenter.Common
{
	public static class ImageExtensions
	{
		#region Methods

		/// <summary>
		/// Sets the image source asynchronously using the specified URI and invokes the callback upon completion.
		/// </summary>
		public static void SetUriSource(this Image image, Uri sourceUri, Action<string> callback)
		{
			WebRequestService.Current.QueueLowPriorityRequest(sourceUri, (QueueResponse response) =>
			{
				// The callback gets the error message on failure and null on success.
				if (response.HasError)
				{
					callback(response.ErrorMessage);
				}
				else
				{
					// Runs on the request queue's callback thread; only the bitmap work below is
					// sent to the UI thread.
					Stream imageStream = IsGifStream(sourceUri, response.ResponseStream) ? DecodeGifImage(response.ResponseStream) : response.ResponseStream;

					// BitmapImage and Image.Source must be touched on the UI thread.
					Deployment.Current.Dispatcher.BeginInvoke(() =>
					{
						BitmapImage bitmapImage = new BitmapImage();
						bitmapImage.SetSource(imageStream);
						image.Source = bitmapImage;
						callback(null);
					});
				}
			});
		}

		#endregion

		#region GIF Parsing

		/// <summary>
		/// Determines whether the specified stream is GIF.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="stream">The stream.</param>
		/// <returns>true if the stream is GIF; false otherwise.</returns>
		static bool IsGifStream(Uri url, Stream stream)
		{
			// A ".gif" URL is trusted without reading the stream; the check is case-sensitive.
			if (url.OriginalString.EndsWith(".gif"))
				return true;

			// peek into the stream for the "GIF" magic number
			var c1 = stream.ReadByte();
			var c2 = stream.ReadByte();
			var c3 = stream.ReadByte();
			// Rewinds the three header bytes so the decoder or BitmapImage reads from the start;
			// the stream must be seekable.
			stream.Seek(-3, SeekOrigin.Current);

			return (c1 == 'G') && (c2 == 'I') && (c3 == 'F');
		}

		/// <summary>
		/// Decodes the first frame of the specified GIF stream into a JPEG.
		/// </summary>
		static Stream DecodeGifImage(Stream imageStream)
		{
			try
			{
				GifDecoder decoder = new GifDecoder();
				ImageTools.Image decodedImage = new ImageTools.Image();
				decoder.Decode(decodedImage, imageStream);
				JpegEncoder encoder = new JpegEncoder();
				MemoryStream jpegStream = new MemoryStream();
				encoder.Encode(decodedImage, jpegStream);
				jpegStream.Seek(0, SeekOrigin.Begin);
				return jpegStream;
			}
			catch (Exception)
			{
				// fail gracefully on a badly-formed GIF
				return new MemoryStream();
			}
		}

		#endregion
	}
}

/*
 * An attached property that, when set true on an Image, hides it at zero opacity until its picture
 * opens and then calls the FadeIn extension. The open signal can come from the Image's own
 * ImageOpened event or through the callback registered with ImageCache. The event handler detaches
 * itself on the first open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NORROVIO.ScoreCenter.Common.Extensions;

namespace NORROVIO.ScoreCenter.Common
{
    public static class ImageFade
    {
        /// <summary>
        /// Defaults to false, and only a change to true does any work: setting it back to false
        /// leaves opacity and handlers as they are.
        /// </summary>
        public static readonly DependencyProperty FadeInProperty = DependencyProperty.RegisterAttached(
            "FadeIn",
            typeof(bool),
            typeof(ImageFade),
            new PropertyMetadata(false, OnFadeInChanged));

        public static bool GetFadeIn(Image obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (bool)obj.GetValue(FadeInProperty);
        }

        public static void SetFadeIn(Image obj, bool value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(FadeInProperty, value);
        }

        private static void OnFadeInChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)o;
            bool fadeIn = (bool)e.NewValue;
            if (fadeIn)
            {
                // Zero opacity keeps the image invisible until OnImageOpened sets it back to 1 and
                // starts the animation.
                image.Opacity = 0;
                image.ImageOpened += OnImageOpened;

                // Required for caching
                ImageCache.SetOnImageOpened(image, OnImageOpened);
            }
        }

        private static void OnImageOpened(object sender, RoutedEventArgs e)
        {
            OnImageOpened(sender as Image);
        }

        private static void OnImageOpened(Image image)
        {
            // Detaching first means a later ImageOpened on the same Image, such as from a new
            // Source, does not run the fade again.
            image.ImageOpened -= OnImageOpened;
            image.Opacity = 1;
            image.FadeIn();
        }
    }
}

/*
 * Extension helpers for a Windows Phone app that recolor theme brushes and backgrounds from hex
 * strings, fade elements with one-off storyboards, navigate the root frame, launch tasks, and
 * defer an action to the next frame or layout pass. The static _taskIsOpen flag ties navigation to
 * task launching: ShowTask sets it, Navigate does nothing while it is set, and the task's
 * Completed event or a half-second DelayedAction clears it. HexToColor is the parser behind every
 * setter that takes a hex string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using NORROVIO.ScoreCenter.Common.Tasks;

namespace NORROVIO.ScoreCenter.Common
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// While true, every ShowTask overload and Navigate return at once, so only one task is
        /// open at a time.
        /// </summary>
        private static bool _taskIsOpen = false;
        /// <summary>
        /// Set by the PhoneCallTask overload of ShowTask; each call replaces the previous action.
        /// </summary>
        private static DelayedAction _phoneTimeoutAction = null;

        public static void SetResourceBrushColor(this Application app, string resourceKey, string hexColor)
        {
            SetResourceBrushColor(app, resourceKey, hexColor, null);
        }

        public static void SetResourceBrushColor(this Application app, string resourceKey, string hexColor, string alpha)
        {
            // Changes the existing brush in place rather than replacing the resource, so elements
            // already using this key show the new color; if the key does not name a
            // SolidColorBrush, theme is null and the assignment throws.
            SolidColorBrush theme = app.Resources[resourceKey] as SolidColorBrush;
            // Null or empty hex makes the brush transparent instead of reaching HexToColor.
            if (String.IsNullOrEmpty(hexColor))
                theme.Color = Colors.Transparent;
            else
                theme.Color = ApplicationExtensions.HexToColor(hexColor, alpha);
        }

        public static void SetBackgroundColor(this Application app, string hexColor)
        {
            // Works only when app is the App subclass; empty hex removes the frame background,
            // whereas the Grid overload falls back to black.
            if (String.IsNullOrEmpty(hexColor))
                (app as App).RootFrame.Background = null;
            else
                (app as App).RootFrame.Background = new SolidColorBrush(ApplicationExtensions.HexToColor(hexColor));
        }

        public static void SetBackgroundColor(this Application app, Color color)
        {
            (app as App).RootFrame.Background = new SolidColorBrush(color);
        }

        public static void SetBackgroundColor(this Grid element, Color color)
        {
            element.Background = new SolidColorBrush(color);
        }

        public static void SetBackgroundColor(this Grid element, string hexColor)
        {
            if (String.IsNullOrEmpty(hexColor))
                element.Background = new SolidColorBrush(Colors.Black);
            else
                element.Background = new SolidColorBrush(ApplicationExtensions.HexToColor(hexColor));
        }

        /// <summary>
        /// Expects at least six hex digits once '#' is removed, read as RR GG BB; anything after
        /// the sixth is ignored and a shorter string makes Substring throw. Example: "#1A2B3C"
        /// gives R=26, G=43, B=60 with alpha 255; alpha "80" gives A=128.
        /// </summary>
        public static Color HexToColor(this string hexColor, string alpha = null)
        {
            hexColor = hexColor.Replace("#", string.Empty);
            byte a = 0, r = 0, g = 0, b = 0;
            
            r = byte.Parse(hexColor.Substring(0, 2), NumberStyles.AllowHexSpecifier);
            g = byte.Parse(hexColor.Substring(2, 2), NumberStyles.AllowHexSpecifier);
            b = byte.Parse(hexColor.Substring(4, 2), NumberStyles.AllowHexSpecifier);

            if (String.IsNullOrEmpty(alpha))
            {
                return Color.FromArgb(255, r, g, b);
            }
            else
            {
                a = byte.Parse(alpha, NumberStyles.AllowHexSpecifier);
                return Color.FromArgb(a, r, g, b);
            }
        }

        public static void FadeIn(this FrameworkElement control)
        {
            FadeIn(control, 300, 1);
        }

        /// <summary>
        /// Animates Opacity from 0 to 1 with an exponential ease-in; it never sets Visibility, so
        /// an element collapsed by FadeOut stays hidden unless the caller makes it Visible.
        /// </summary>
        public static void FadeIn(this FrameworkElement control, int time, int exponent)
        {
            //-- Fade It
            Storyboard sb = new Storyboard();

            sb.Children.Add(new DoubleAnimation()
            {
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn, Exponent = exponent },
                Duration = TimeSpan.FromMilliseconds(time),
                From = 0,
                To = 1
            });

            Storyboard.SetTargetProperty(sb.Children[0], new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTarget(sb.Children[0], control);

            sb.Completed += new EventHandler((s, args) =>
            {
                //Stop The Animation
                sb.Stop();
            });

            sb.Begin();
        }

        public static void FadeOut(this FrameworkElement control)
        {
            FadeOut(control, 300, 1);
        }

        public static void FadeOut(this FrameworkElement control, int time, int exponent)
        {
            //-- Fade It
            Storyboard sb = new Storyboard();

            sb.Children.Add(new DoubleAnimation()
            {
                EasingFunction = new ExponentialEase() { EasingMode = EasingMode.EaseIn, Exponent = exponent },
                Duration = TimeSpan.FromMilliseconds(time),
                From = 1,
                To = 0
            });

            Storyboard.SetTargetProperty(sb.Children[0], new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTarget(sb.Children[0], control);

            // The element is collapsed only once the fade ends, so it keeps its layout space while
            // fading.
            sb.Completed += new EventHandler((s, args) =>
            {
                //Stop The Animation
                sb.Stop();
                control.Visibility = Visibility.Collapsed;
            });

            sb.Begin();
        }

        public static void Navigate(this Application application, Uri uri)
        {
            PhoneApplicationFrame frame = application.RootVisual as PhoneApplicationFrame;

            //-- Ensure We Are NOT Already Visiting The Same URL
            if (frame == null)
                return;

            if (uri == null)
                return;

            // URIs are compared by OriginalString, so "/Page.xaml" and "/Page.xaml?id=1" count as
            // different and the second still navigates.
            if (uri.OriginalString == frame.CurrentSource.OriginalString)
                return;

            // Navigation is dropped, not queued, while a task is open.
            if (_taskIsOpen)
                return;

            //-- Begin Navigation To Requested Page
            frame.Navigate(uri);
        }

        public static void ShowTask(this Application application, CustomLauncherBase task)
        {
            if (_taskIsOpen)
                return;

            // Set before Show so navigation requested while the task launches is ignored.
            _taskIsOpen = true;

            //-- Re-Allow Navigation When The Task Closes
            task.Completed += (s, args) =>
            {
                _taskIsOpen = false;
            };

            task.Show();
        }

        public static void ShowTask(this Application application, PhoneCallTask task)
        {
            if (_taskIsOpen)
                return;

            _taskIsOpen = true;

            //-- When triggering the task the main window will freeze until the phone shows, pushing the window
            //-- down behind the task.  When the user comes back, the main window is jarringly unfrozen without
            //-- actually going through the navigation animations.
            //--
            //-- We'll reset the navigation block after a specified delay (give it half of a second).
            task.Show();

            _phoneTimeoutAction = new DelayedAction(() =>
            {
                _taskIsOpen = false;

            }, TimeSpan.FromSeconds(0.5));
        }

        /// <summary>
        /// Returns null when application is null, its root visual is not a PhoneApplicationFrame,
        /// or the frame's content is not a PhoneApplicationPage.
        /// </summary>
        public static PhoneApplicationPage GetActivePage(this Application application)
        {
            PhoneApplicationPage page = null;
            if (application != null)
            {
                PhoneApplicationFrame frame = application.RootVisual as PhoneApplicationFrame;
                if (frame != null)
                {
                    page = frame.Content as PhoneApplicationPage;
                }
            }

            return page;
        }

        /// <summary>
        /// The handler starts as null so the lambda can refer to itself and unsubscribe; detaching
        /// before calling action makes it run once, on the next rendering event, and stay detached
        /// even if action throws.
        /// </summary>
        public static void InvokeOnCompositionTargetRendering(Action action)
        {
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                CompositionTarget.Rendering -= handler;
                action();
            };
            CompositionTarget.Rendering += handler;
        }

        public static void InvokeOnLayoutUpdated(this FrameworkElement element, Action action)
        {
            EventHandler handler = null;
            // As above, the handler removes itself, so the action runs once, after the next
            // layout pass.
            handler = (sender, e) =>
            {
                element.LayoutUpdated -= handler;
                action();
            };
            element.LayoutUpdated += handler;
        }
    }
}

// Stand-in for Silverlight's System.Windows.Media (+ .Animation, .Imaging): brushes and colours,
// transforms and projections, images, the visual tree helper, CompositionTarget and storyboards.
// Storyboards run to their end values at once and raise Completed through the dispatcher.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
    }

    public abstract class Brush : DependencyObject { public double Opacity { get; set; } = 1; }

    public class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), new PropertyMetadata(Colors.Transparent));
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
    }

    public class ImageBrush : Brush { public ImageSource ImageSource { get; set; } public Stretch Stretch { get; set; } }

    public abstract class ImageSource : DependencyObject { }

    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum LineStackingStrategy { MaxHeight, BlockLineHeight }
    public enum AlignmentX { Left, Center, Right }

    public class FontFamily
    {
        public FontFamily(string source) { Source = source; }
        public string Source { get; private set; }
    }

    public struct FontWeight { internal int Weight; }
    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
        public static FontWeight SemiBold { get { return new FontWeight { Weight = 600 }; } }
        public static FontWeight Light { get { return new FontWeight { Weight = 300 }; } }
        public static FontWeight Black { get { return new FontWeight { Weight = 900 }; } }
    }
    public struct FontStyle { internal int Style; }
    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle(); } }
        public static FontStyle Italic { get { return new FontStyle { Style = 1 }; } }
    }

    public class CacheMode : DependencyObject { }
    public class BitmapCache : CacheMode { }

    public class Geometry : DependencyObject { }
    public class RectangleGeometry : Geometry { public Rect Rect { get; set; } }

    public class GeneralTransform : DependencyObject
    {
        /// <summary>
        /// Gives the point back unchanged whatever the transform holds, unlike Silverlight, which
        /// maps the point through the transform.
        /// </summary>
        public Point Transform(Point point) { return point; }
    }

    public class Transform : GeneralTransform { }
    public class MatrixTransform : Transform { }

    public class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
    }

    public class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), new PropertyMetadata(0.0));
        public double Angle { get { return (double)GetValue(AngleProperty); } set { SetValue(AngleProperty, value); } }
    }

    public class CompositeTransform : Transform
    {
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public double TranslateX { get { return (double)GetValue(TranslateXProperty); } set { SetValue(TranslateXProperty, value); } }
        public double TranslateY { get { return (double)GetValue(TranslateYProperty); } set { SetValue(TranslateYProperty, value); } }
    }

    [Markup.ContentProperty("Children")]
    public class TransformGroup : Transform { public Collection<Transform> Children { get; } = new Collection<Transform>(); }

    public class Projection : DependencyObject { }

    public class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = DependencyProperty.Register("RotationX", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RotationYProperty = DependencyProperty.Register("RotationY", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RotationZProperty = DependencyProperty.Register("RotationZ", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public static readonly DependencyProperty GlobalOffsetXProperty = DependencyProperty.Register("GlobalOffsetX", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public static readonly DependencyProperty GlobalOffsetYProperty = DependencyProperty.Register("GlobalOffsetY", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public static readonly DependencyProperty GlobalOffsetZProperty = DependencyProperty.Register("GlobalOffsetZ", typeof(double), typeof(PlaneProjection), new PropertyMetadata(0.0));
        public double RotationX { get { return (double)GetValue(RotationXProperty); } set { SetValue(RotationXProperty, value); } }
        public double RotationY { get { return (double)GetValue(RotationYProperty); } set { SetValue(RotationYProperty, value); } }
        public double RotationZ { get { return (double)GetValue(RotationZProperty); } set { SetValue(RotationZProperty, value); } }
        public double GlobalOffsetX { get { return (double)GetValue(GlobalOffsetXProperty); } set { SetValue(GlobalOffsetXProperty, value); } }
        public double GlobalOffsetY { get { return (double)GetValue(GlobalOffsetYProperty); } set { SetValue(GlobalOffsetYProperty, value); } }
        public double GlobalOffsetZ { get { return (double)GetValue(GlobalOffsetZProperty); } set { SetValue(GlobalOffsetZProperty, value); } }
        public double CenterOfRotationX { get; set; } = 0.5;
        public double CenterOfRotationY { get; set; } = 0.5;
        public double CenterOfRotationZ { get; set; }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference) { return (reference as UIElement)?.VisualParent; }
        public static int GetChildrenCount(DependencyObject reference) { return (reference as UIElement)?.VisualChildren.Count ?? 0; }
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { return ((UIElement)reference).VisualChildren[childIndex]; }
        /// <summary>
        /// Always gives an empty sequence in this stub, unlike Silverlight, which returns the
        /// elements under the point within the subtree.
        /// </summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point p, UIElement subtree) { return Enumerable.Empty<UIElement>(); }
    }

    /// <summary>Rendering is raised after each dispatcher pass, as after each frame.</summary>
    public static class CompositionTarget
    {
        public static event EventHandler Rendering;
        internal static void RaiseRendering() { Rendering?.Invoke(null, EventArgs.Empty); }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public abstract class BitmapSource : ImageSource
    {
        private bool? _ready;
        private Action<bool> _waiting;
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the image; an empty or unreadable stream fails.</summary>
        public void SetSource(Stream streamSource)
        {
            var ms = new MemoryStream();
            streamSource.CopyTo(ms);
            Bytes = ms.ToArray();
            bool ok = Bytes.Length > 0;
            if (ok)
            {
                using (var bmp = SkiaSharp.SKBitmap.Decode(Bytes))
                {
                    ok = bmp != null;
                    if (ok) { PixelWidth = bmp.Width; PixelHeight = bmp.Height; }
                }
            }
            Ready(ok);
        }

        internal byte[] Bytes { get; private set; }
        /// <summary>Whether the image opened (null while it loads).</summary>
        internal bool? Opened { get { return _ready; } }

        internal void Ready(bool ok)
        {
            _ready = ok;
            var w = _waiting;
            _waiting = null;
            if (w != null) Deployment.Current.Dispatcher.BeginInvoke(() => w(ok));
            RaiseReady(ok);
        }

        internal virtual void RaiseReady(bool ok) { }

        internal void WhenReady(Action<bool> action)
        {
            if (_ready.HasValue) { var ok = _ready.Value; Deployment.Current.Dispatcher.BeginInvoke(() => action(ok)); }
            else _waiting += action;
        }
    }

    /// <summary>An image from an address: relative ones are the app's own files; absolute ones are downloaded.</summary>
    public class BitmapImage : BitmapSource
    {
        private Uri _uriSource;
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public BitmapCreateOptions CreateOptions { get; set; }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource
        {
            get { return _uriSource; }
            set
            {
                _uriSource = value;
                if (value == null) return;
                // A relative address counts as opened at once, with no file read, so PixelWidth
                // and PixelHeight stay 0 and Bytes stays null. Silverlight loads the packaged file
                // and sets the size.
                if (!value.IsAbsoluteUri) { Ready(true); return; }
                Dispatcher.Track(Task.Run(() =>
                {
                    try
                    {
                        var request = WebRequest.Create(value);
                        using (var response = request.GetResponse())
                        using (var stream = response.GetResponseStream())
                        {
                            var ms = new MemoryStream();
                            stream.CopyTo(ms);
                            ms.Position = 0;
                            Deployment.Current.Dispatcher.BeginInvoke(() => { try { SetSource(ms); } catch (Exception) { Ready(false); } });
                        }
                    }
                    catch (Exception) { Deployment.Current.Dispatcher.BeginInvoke(() => Ready(false)); }
                }));
            }
        }

        internal override void RaiseReady(bool ok)
        {
            if (ok) ImageOpened?.Invoke(this, new RoutedEventArgs());
            else ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs());
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int width, int height) { PixelWidth = width; PixelHeight = height; Pixels = new int[width * height]; }
        /// <summary>
        /// Copies only the size, so Pixels are all zero. Silverlight copies the source's pixels.
        /// </summary>
        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight) { }
        /// <summary>
        /// Always 480 by 800 with zeroed pixels, and the element is never drawn. Silverlight sizes
        /// the bitmap to the element and renders it.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform) : this(480, 800) { }
        public int[] Pixels { get; private set; }
        /// <summary>
        /// Render and Invalidate do nothing here, so Pixels never reflect an element.
        /// </summary>
        public void Render(UIElement element, Transform transform) { }
        public void Invalidate() { }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }
    public enum FillBehavior { HoldEnd, Stop }
    public enum ClockState { Active, Filling, Stopped }

    public abstract class EasingFunctionBase : DependencyObject
    {
        public EasingMode EasingMode { get; set; }
        /// <summary>
        /// Returns the time unchanged for every subclass, ignoring EasingMode, Exponent and
        /// Amplitude. Silverlight applies each easing curve.
        /// </summary>
        public double Ease(double normalizedTime) { return normalizedTime; }
    }
    public interface IEasingFunction { double Ease(double normalizedTime); }
    public class ExponentialEase : EasingFunctionBase, IEasingFunction { public double Exponent { get; set; } }
    public class BackEase : EasingFunctionBase, IEasingFunction { public double Amplitude { get; set; } }
    public class CubicEase : EasingFunctionBase, IEasingFunction { }
    public class QuadraticEase : EasingFunctionBase, IEasingFunction { }
    public class SineEase : EasingFunctionBase, IEasingFunction { }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }
        public static KeyTime FromTimeSpan(TimeSpan ts) { return new KeyTime { TimeSpan = ts }; }
        public static implicit operator KeyTime(TimeSpan ts) { return FromTimeSpan(ts); }
    }

    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever { get { return new RepeatBehavior(); } }
    }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public bool AutoReverse { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public event EventHandler Completed;
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }
        internal DependencyObject Target;
        internal string TargetName;
        internal PropertyPath TargetProperty;
        internal virtual object EndValue { get { return null; } }
    }

    public class TimelineCollection : Collection<Timeline> { }

    [Markup.ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private readonly List<KeyValuePair<DependencyObject, DependencyProperty>> _held = new List<KeyValuePair<DependencyObject, DependencyProperty>>();
        private int _run;
        public TimelineCollection Children { get; } = new TimelineCollection();

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }
        public static void SetTargetName(Timeline timeline, string name) { timeline.TargetName = name; }
        public static string GetTargetName(Timeline timeline) { return timeline.TargetName; }
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { timeline.TargetProperty = path; }
        public static PropertyPath GetTargetProperty(Timeline timeline) { return timeline.TargetProperty; }

        /// <summary>Every animation takes its end value; Completed follows through the dispatcher.</summary>
        public void Begin()
        {
            // Stop first puts back every value held by an earlier Begin. Its counter bump also
            // keeps that run's pending Completed from firing.
            Stop();
            foreach (var child in Children)
            {
                var target = child.Target ?? Target;
                var path = child.TargetProperty ?? TargetProperty;
                var name = child.TargetName ?? TargetName;
                if (target == null && name != null) target = (Owner as FrameworkElement)?.FindName(name) as DependencyObject;
                DependencyProperty dp;
                target = Resolve(target, path, out dp);
                // Duration, BeginTime, From, By, AutoReverse, RepeatBehavior and easing are never
                // read, so only the end value matters. A child with no end value, or whose target
                // or property can't be found, is skipped silently.
                if (target == null || dp == null || child.EndValue == null) continue;
                target.SetAnimatedValue(dp, System.Windows.Data.BindingExpression.Coerce(child.EndValue, dp.PropertyType), false);
                _held.Add(new KeyValuePair<DependencyObject, DependencyProperty>(target, dp));
            }
            // Each Begin or Stop advances _run, so a queued Completed whose number no longer
            // matches is dropped. For example, Begin takes run 1, then Stop makes _run 2, and that
            // callback returns without raising.
            var run = ++_run;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (run != _run) return;
                // Children complete before the storyboard itself. With FillBehavior.Stop,
                // Silverlight would restore the base values when the animation ends, but here the
                // end values are held until Stop or the next Begin.
                foreach (var c in Children) c.RaiseCompleted();
                RaiseCompleted();
            });
        }

        /// <summary>The element whose Resources hold this storyboard (for TargetName).</summary>
        internal FrameworkElement Owner;

        public void Stop()
        {
            _run++;
            foreach (var h in _held) h.Key.SetAnimatedValue(h.Value, null, true);
            _held.Clear();
        }

        public void Pause() { }
        public void Resume() { }
        public void SkipToFill() { }
        /// <summary>
        /// Pause, Resume and SkipToFill do nothing, and the state is always Stopped, even just
        /// after Begin. Silverlight reports Active while a storyboard runs.
        /// </summary>
        public ClockState GetCurrentState() { return ClockState.Stopped; }

        /// <summary>Follows a path such as "(UIElement.Projection).(PlaneProjection.RotationY)".</summary>
        private static DependencyObject Resolve(DependencyObject target, PropertyPath path, out DependencyProperty dp)
        {
            dp = null;
            if (target == null || path == null) return null;
            dp = path.Parameter as DependencyProperty;
            if (dp != null) return target;
            // Parentheses are trimmed from each dot-separated piece. For example,
            // "(UIElement.Projection).(PlaneProjection.RotationY)" becomes UIElement, Projection,
            // PlaneProjection, RotationY, and the pairing loop below then keeps Projection and
            // RotationY.
            var parts = (path.Path ?? "").Split('.').Select(p => p.Trim('(', ')')).Where(p => p.Length > 0).ToList();
            var names = new List<string>();
            for (int i = 0; i < parts.Count; i++)
            {
                // "(Type.Property)" pairs name a type then a property; a bare name is a property.
                if (i + 1 < parts.Count && char.IsUpper(parts[i][0]) && (path.Path.Contains("(" + parts[i] + "." + parts[i + 1] + ")"))) { names.Add(parts[i + 1]); i++; }
                else names.Add(parts[i]);
            }
            for (int i = 0; i < names.Count; i++)
            {
                dp = DependencyProperty.Find(target.GetType(), names[i]);
                if (dp == null) return null;
                // Every name but the last must yield a DependencyObject to step into; otherwise
                // the path fails with null.
                if (i < names.Count - 1) { target = target.GetValue(dp) as DependencyObject; if (target == null) return null; }
            }
            return target;
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public IEasingFunction EasingFunction { get; set; }
        /// <summary>
        /// Only To is taken. An animation with only By set therefore leaves the property unchanged,
        /// whereas Silverlight adds By to the starting value.
        /// </summary>
        internal override object EndValue { get { return To; } }
    }

    public class ColorAnimation : Timeline
    {
        public Color? From { get; set; }
        public Color? To { get; set; }
        internal override object EndValue { get { return To; } }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }
    public class EasingDoubleKeyFrame : DoubleKeyFrame { public IEasingFunction EasingFunction { get; set; } }
    public class LinearDoubleKeyFrame : DoubleKeyFrame { }
    public class DiscreteDoubleKeyFrame : DoubleKeyFrame { }
    public class DoubleKeyFrameCollection : Collection<DoubleKeyFrame> { }

    [Markup.ContentProperty("KeyFrames")]
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public DoubleKeyFrameCollection KeyFrames { get; } = new DoubleKeyFrameCollection();
        /// <summary>
        /// The frame with the latest KeyTime wins, whatever its place in the collection. If several
        /// share that time, the one listed last among them is taken, since OrderBy keeps their
        /// order.
        /// </summary>
        internal override object EndValue { get { return KeyFrames.Count == 0 ? (object)null : KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value; } }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
        public KeyTime KeyTime { get; set; }
    }
    public class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    [Markup.ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public Collection<ObjectKeyFrame> KeyFrames { get; } = new Collection<ObjectKeyFrame>();
        internal override object EndValue { get { return KeyFrames.Count == 0 ? null : KeyFrames.OrderBy(k => k.KeyTime.TimeSpan).Last().Value; } }
    }
}

// Stand-in for Silverlight's System.Windows.Data: Binding follows INotifyPropertyChanged along its
// path, from a Source, an ElementName, the templated parent or the inherited DataContext, and
// updates its target (and its source, TwoWay).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Data
{
    /// <summary>
    /// Resolves a source (Source, ElementName, RelativeSource or the inherited DataContext) and
    /// walks the dotted path through dependency properties or public reflection properties. It
    /// subscribes to each INotifyPropertyChanged object on the way, applies fallback, converter or
    /// format and null value, then writes the target. TwoWay writes go back to the last object on
    /// the path. The Updating flag brackets every write, and TemplateWatch refreshes template
    /// bindings when the templated parent's property changes.
    /// </summary>
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default, Explicit }
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        public bool NotifyOnValidationError { get; set; }
        /// <summary>
        /// Both flags are stored but never read here. With ValidatesOnExceptions set, Silverlight
        /// catches exceptions from the source setter and reports them as validation errors;
        /// UpdateSource in this stub lets them propagate.
        /// </summary>
        public bool ValidatesOnExceptions { get; set; }

        internal BindingExpressionBase CreateExpression(DependencyObject target, DependencyProperty dp) { return new BindingExpression(this, target, dp); }
    }

    public abstract class BindingExpressionBase
    {
        internal bool Updating;
        internal abstract bool IsTwoWay { get; }
        internal abstract void Refresh();
        internal abstract void Detach();
        internal abstract void UpdateSource(object value);
        internal virtual void OnDataContextChanged() { }
    }

    public class BindingExpression : BindingExpressionBase
    {
        private readonly Binding _binding;
        private readonly DependencyObject _target;
        private readonly DependencyProperty _dp;
        private readonly string[] _steps;
        private INotifyPropertyChanged[] _watched = new INotifyPropertyChanged[0];
        private DependencyObject _watchedDo;
        private object _leafOwner;

        internal BindingExpression(Binding binding, DependencyObject target, DependencyProperty dp)
        {
            _binding = binding;
            _target = target;
            _dp = dp;
            _steps = (binding.Path?.Path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Where(s => s != "").ToArray();
        }

        public Binding ParentBinding { get { return _binding; } }
        public object DataItem { get { return ResolveSource(); } }
        internal override bool IsTwoWay { get { return _binding.Mode == BindingMode.TwoWay; } }

        private bool UsesDataContext { get { return _binding.Source == null && _binding.ElementName == null && _binding.RelativeSource == null; } }

        internal override void OnDataContextChanged() { if (UsesDataContext) Refresh(); }

        private object ResolveSource()
        {
            if (_binding.Source != null) return _binding.Source;
            var fe = _target as FrameworkElement;
            if (_binding.ElementName != null) return fe?.FindName(_binding.ElementName);
            if (_binding.RelativeSource != null) return _binding.RelativeSource.Mode == RelativeSourceMode.Self ? _target : fe?.TemplatedParent;
            if (fe == null) return null;
            // The target's own DataContext binding reads the parent's context.
            return _dp == FrameworkElement.DataContextProperty ? (fe.VisualParent as FrameworkElement)?.DataContext : fe.DataContext;
        }

        internal override void Refresh()
        {
            Unwatch();
            object value = ResolveSource();
            var watched = new System.Collections.Generic.List<INotifyPropertyChanged>();
            bool ok = true;
            _leafOwner = null;
            for (int i = 0; i < _steps.Length && value != null; i++)
            {
                var npc = value as INotifyPropertyChanged;
                if (npc != null) { npc.PropertyChanged += OnSourceChanged; watched.Add(npc); }
                if (i == _steps.Length - 1) _leafOwner = value;
                value = Read(value, _steps[i], ref ok);
            }
            if (value == null && _steps.Length > 0 && _leafOwner == null) ok = false;
            _watched = watched.ToArray();
            if (!ok && _binding.FallbackValue != null) value = _binding.FallbackValue;
            if (_binding.Converter != null) value = _binding.Converter.Convert(value, _dp.PropertyType, _binding.ConverterParameter, _binding.ConverterCulture ?? CultureInfo.CurrentCulture);
            else if (_binding.StringFormat != null && value != null) value = string.Format(_binding.StringFormat.Contains("{") ? _binding.StringFormat : "{0:" + _binding.StringFormat + "}", value);
            if (value == null && _binding.TargetNullValue != null) value = _binding.TargetNullValue;
            Updating = true;
            try { _target.SetValue(_dp, Coerce(value, _dp.PropertyType)); }
            finally { Updating = false; }
        }

        private object Read(object owner, string step, ref bool ok)
        {
            var dobj = owner as DependencyObject;
            if (dobj != null)
            {
                var dp = DependencyProperty.Find(owner.GetType(), step);
                if (dp != null)
                {
                    _watchedDo = dobj;
                    return dobj.GetValue(dp);
                }
            }
            var prop = owner.GetType().GetProperty(step, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (prop == null) { ok = false; return null; }
            return prop.GetValue(owner, null);
        }

        private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any PropertyChanged from any object on the path, whatever name it carries, queues a
            // full refresh on the dispatcher. Silverlight reacts only to the watched property's
            // name (or an empty one) and updates the target at once.
            if (!Updating) Deployment.Current.Dispatcher.BeginInvoke(Refresh);
        }

        internal override void UpdateSource(object value)
        {
            if (_leafOwner == null || _steps.Length == 0) return;
            var prop = _leafOwner.GetType().GetProperty(_steps[_steps.Length - 1]);
            // ConvertBack always gets the current culture here and ignores ConverterCulture,
            // though Refresh passes that culture to Convert; Silverlight gives ConverterCulture to
            // both directions.
            if (_binding.Converter != null) value = _binding.Converter.ConvertBack(value, prop.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentCulture);
            Updating = true;
            try { prop?.SetValue(_leafOwner, Coerce(value, prop.PropertyType), null); }
            finally { Updating = false; }
        }

        public void UpdateSource() { UpdateSource(_target.GetValue(_dp)); }

        private void Unwatch()
        {
            foreach (var w in _watched) w.PropertyChanged -= OnSourceChanged;
            _watched = new INotifyPropertyChanged[0];
        }

        internal override void Detach() { Unwatch(); }

        /// <summary>Converts a bound value to what the target property holds, as the runtime's converters do.</summary>
        internal static object Coerce(object value, Type type)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return value.ToString();
            if (type == typeof(ImageSource))
            {
                var uri = value as Uri ?? (value is string s && s.Length > 0 ? new Uri(s, UriKind.RelativeOrAbsolute) : null);
                return uri == null ? null : new BitmapImage(uri);
            }
            try { return Markup.XamlLoader.ConvertValue(value.ToString(), type); }
            catch (Exception) { return type.IsValueType ? Activator.CreateInstance(type) : null; }
        }
    }

    /// <summary>{TemplateBinding X}: follows a property of the templated parent.</summary>
    internal class TemplateBindingExpression : BindingExpressionBase
    {
        private readonly DependencyObject _source;
        private readonly DependencyProperty _sourceDp;
        private readonly DependencyObject _target;
        private readonly DependencyProperty _dp;

        internal TemplateBindingExpression(DependencyObject source, DependencyProperty sourceDp, DependencyObject target, DependencyProperty dp)
        {
            _source = source; _sourceDp = sourceDp; _target = target; _dp = dp;
            var fe = source as FrameworkElement;
            TemplateWatch.Add(source, this);
        }

        internal DependencyProperty SourceProperty { get { return _sourceDp; } }
        internal override bool IsTwoWay { get { return false; } }
        internal override void Refresh()
        {
            Updating = true;
            try { _target.SetValue(_dp, BindingExpression.Coerce(_source.GetValue(_sourceDp), _dp.PropertyType)); }
            finally { Updating = false; }
        }
        internal override void Detach() { TemplateWatch.Remove(_source, this); }
        internal override void UpdateSource(object value) { }
    }

    /// <summary>Template bindings per templated parent, refreshed when its property changes.</summary>
    internal static class TemplateWatch
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, System.Collections.Generic.List<TemplateBindingExpression>> _map =
            new System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, System.Collections.Generic.List<TemplateBindingExpression>>();

        internal static void Add(DependencyObject source, TemplateBindingExpression e) { _map.GetOrCreateValue(source).Add(e); }
        internal static void Remove(DependencyObject source, TemplateBindingExpression e) { System.Collections.Generic.List<TemplateBindingExpression> l; if (_map.TryGetValue(source, out l)) l.Remove(e); }

        internal static void Changed(DependencyObject source, DependencyProperty dp)
        {
            System.Collections.Generic.List<TemplateBindingExpression> l;
            if (_map.TryGetValue(source, out l)) foreach (var e in l.Where(x => x.SourceProperty == dp).ToList()) e.Refresh();
        }
    }
}

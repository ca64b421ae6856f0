// Stand-in for Silverlight's XAML loader (Application.LoadComponent, System.Windows.Markup.XamlReader):
// builds the stand-in's elements from XAML at run time, with resources, styles, templates, bindings,
// template bindings, names and event handlers wired to the root object.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            // No check is made that the root element declares the default XAML namespace. An
            // element with no namespace resolves as if it were in the presentation namespace,
            // because ResolveType treats "" that way. Silverlight rejects such a string.
            var el = XElement.Parse(xaml);
            return XamlLoader.Create(new XamlNode(el), new XamlContext());
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>A piece of XAML kept for later (a template's content).</summary>
    internal class XamlNode
    {
        internal XamlNode(XElement element) { Element = element; }
        internal XElement Element { get; private set; }
    }

    internal class XamlContext
    {
        internal object Root;
        internal Dictionary<string, object> Names = new Dictionary<string, object>();
        internal List<IDictionary> Resources = new List<IDictionary>();
        internal DependencyObject TemplatedParent;
        internal Type StyleTarget;

        internal XamlContext Copy()
        {
            return new XamlContext { Root = Root, Names = Names, Resources = new List<IDictionary>(Resources), TemplatedParent = TemplatedParent, StyleTarget = StyleTarget };
        }
    }

    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Silverlight = "http://schemas.microsoft.com/client/2007";
        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes",
            "System.Windows.Documents", "System.Windows.Data", "System.Windows.Input", "Microsoft.Phone.Controls"
        };
        private static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();
        private static readonly Dictionary<Assembly, ResourceDictionary> _generic = new Dictionary<Assembly, ResourceDictionary>();

        #region Entry points

        internal static void LoadComponent(object component, Uri uri)
        {
            var asm = component.GetType().Assembly;
            var el = XElement.Parse(ReadResource(asm, uri.OriginalString));
            var ctx = new XamlContext { Root = component };
            if (component is Application) ctx.Resources.Add(((Application)component).Resources);
            Populate(component, el, ctx);
            var fe = component as FrameworkElement;
            if (fe != null) fe.NameScope = ctx.Names;
        }

        /// <summary>Reads an embedded XAML file by its path ("/Assembly;component/Views/Home.xaml" or "Views/Home.xaml").</summary>
        internal static string ReadResource(Assembly asm, string path)
        {
            var i = path.IndexOf(";component/", StringComparison.Ordinal);
            if (i >= 0) path = path.Substring(i + ";component/".Length);
            path = path.TrimStart('/');
            using (var s = asm.GetManifestResourceStream(path))
            {
                if (s == null) throw new XamlParseException("No XAML resource " + path + " in " + asm.GetName().Name);
                return new StreamReader(s).ReadToEnd();
            }
        }

        /// <summary>The default style of a control type, from its assembly's Themes/Generic.xaml.</summary>
        internal static Style DefaultStyle(Type type)
        {
            if (type == null) return null;
            ResourceDictionary dict;
            lock (_generic)
            {
                if (!_generic.TryGetValue(type.Assembly, out dict))
                {
                    _generic[type.Assembly] = dict = new ResourceDictionary();
                    if (type.Assembly.GetManifestResourceNames().Contains("Themes/Generic.xaml"))
                    {
                        var el = XElement.Parse(ReadResource(type.Assembly, "Themes/Generic.xaml"));
                        var ctx = new XamlContext { Root = dict };
                        ctx.Resources.Add(dict);
                        Populate(dict, el, ctx);
                    }
                }
            }
            return dict[type] as Style;
        }

        internal static FrameworkElement LoadTemplate(FrameworkTemplate template, DependencyObject templatedParent, Dictionary<string, object> names)
        {
            var ctx = template.Context.Copy();
            ctx.Names = names;
            ctx.TemplatedParent = templatedParent;
            var child = template.Node.Element.Elements().FirstOrDefault();
            return child == null ? null : Create(new XamlNode(child), ctx) as FrameworkElement;
        }

        #endregion

        #region Building

        internal static object Create(XamlNode node, XamlContext ctx)
        {
            var el = node.Element;
            var type = ResolveType(el.Name, el);
            if (typeof(FrameworkTemplate).IsAssignableFrom(type))
            {
                var t = (FrameworkTemplate)Activator.CreateInstance(type);
                t.Node = new XamlNode(el);
                t.Context = ctx.Copy();
                var target = el.Attribute("TargetType");
                if (target != null && t is ControlTemplate) ((ControlTemplate)t).TargetType = ResolveTypeName(target.Value, el);
                return t;
            }
            if (type == typeof(string)) return el.Value;
            if (type.IsValueType && !el.HasElements) return ConvertValue(el.Value.Trim(), type);
            object obj;
            try { obj = Activator.CreateInstance(type); }
            catch (Exception ex) { throw new XamlParseException("Cannot create " + type.FullName, ex.InnerException ?? ex); }
            var fe = obj as FrameworkElement;
            if (fe != null && ctx.TemplatedParent != null) fe.TemplatedParent = ctx.TemplatedParent;
            Populate(obj, el, ctx);
            if (obj is ContentPresenter && ctx.TemplatedParent != null) ((ContentPresenter)obj).AttachToTemplatedParent();
            if (obj is ItemsPresenter && ctx.TemplatedParent is ItemsControl) ((ItemsControl)ctx.TemplatedParent).AttachPresenter((ItemsPresenter)obj);
            return obj;
        }

        private static void Populate(object obj, XElement el, XamlContext ctx)
        {
            var type = obj.GetType();
            ctx = ctx.Copy();
            var fe = obj as FrameworkElement;
            if (fe != null) ctx.Resources.Insert(0, fe.Resources);
            if (obj is ResourceDictionary && !ctx.Resources.Contains((IDictionary)obj)) ctx.Resources.Insert(0, (IDictionary)obj);
            var style = obj as Style;
            if (style != null)
            {
                var tt = el.Attribute("TargetType");
                if (tt != null) style.TargetType = ResolveTypeName(tt.Value, el);
                ctx.StyleTarget = style.TargetType;
            }
            if (obj is Setter) { PopulateSetter((Setter)obj, el, ctx); return; }
            if (obj is Storyboard && fe == null) ((Storyboard)obj).Owner = ctx.Root as FrameworkElement;

            foreach (var a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration) continue;
                var name = a.Name.LocalName;
                if (a.Name.Namespace == X)
                {
                    if (name == "Name") SetName(obj, a.Value, ctx);
                    continue;
                }
                if (name == "TargetType" && (style != null)) continue;
                if (name == "Name" && fe != null) { SetName(obj, a.Value, ctx); continue; }
                // An attached property from another namespace names its owner with a prefix.
                if (a.Name.Namespace != XNamespace.None) name = el.GetPrefixOfNamespace(a.Name.Namespace) + ":" + name;
                SetMember(obj, type, name, a.Value, el, ctx);
            }

            var content = ContentPropertyName(type);
            var items = new List<object>();
            foreach (var n in el.Nodes())
            {
                var child = n as XElement;
                if (child == null)
                {
                    var text = (n as XText)?.Value.Trim();
                    if (!string.IsNullOrEmpty(text)) items.Add(text);
                    continue;
                }
                var local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    var owner = ResolveType(XName.Get(local.Substring(0, dot), child.Name.NamespaceName), child);
                    if (owner.IsAssignableFrom(type)) SetPropertyElement(obj, type, local.Substring(dot + 1), child, ctx);
                    else SetAttachedPropertyElement((DependencyObject)obj, owner, local.Substring(dot + 1), child, ctx);
                    continue;
                }
                var created = Create(new XamlNode(child), ctx);
                var key = child.Attribute(XName.Get("Key", X))?.Value;
                if (obj is IDictionary)
                {
                    AddToDictionary((IDictionary)obj, key, created);
                    continue;
                }
                items.Add(created);
            }
            if (items.Count == 0) return;
            if (obj is TextBlock && items.All(i => i is string)) { ((TextBlock)obj).Text = string.Join(" ", items); return; }
            if (content == null)
            {
                if (obj is IList) { foreach (var i in items) ((IList)obj).Add(i); return; }
                throw new XamlParseException(type.Name + " takes no content");
            }
            AssignContent(obj, type, content, items, ctx);
        }

        private static void AddToDictionary(IDictionary dict, string key, object value)
        {
            object k = key;
            if (k == null && value is Style) k = ((Style)value).TargetType;
            if (k == null && value is ControlTemplate) k = ((ControlTemplate)value).TargetType;
            if (k == null) throw new XamlParseException("A resource needs x:Key");
            dict[k] = value;
        }

        private static void AssignContent(object obj, Type type, string content, List<object> items, XamlContext ctx)
        {
            var prop = type.GetProperty(content, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            var current = prop.GetValue(obj, null);
            if (current is IList && !(items.Count == 1 && prop.PropertyType.IsInstanceOfType(items[0]) && prop.CanWrite))
            {
                foreach (var i in items) ((IList)current).Add(i is string && current is Documents.InlineCollection ? new Documents.Run { Text = (string)i } : i);
                return;
            }
            if (items.Count != 1) throw new XamlParseException(type.Name + "." + content + " takes one item");
            var dp = DependencyProperty.Find(type, content);
            var value = items[0] is string ? ConvertValue((string)items[0], prop.PropertyType) : items[0];
            if (dp != null && obj is DependencyObject) ((DependencyObject)obj).SetValue(dp, value);
            else prop.SetValue(obj, value, null);
        }

        private static void SetPropertyElement(object obj, Type type, string propName, XElement child, XamlContext ctx)
        {
            var prop = type.GetProperty(propName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            var dp = DependencyProperty.Find(type, propName);
            var current = prop?.GetValue(obj, null);
            var children = child.Elements().ToList();
            if (current is IDictionary && !(children.Count == 1 && ResolveType(children[0].Name, children[0]) == typeof(ResourceDictionary)))
            {
                var dict = (IDictionary)current;
                var inner = ctx.Copy();
                inner.Resources.Insert(0, dict);
                foreach (var c in children) AddToDictionary(dict, c.Attribute(XName.Get("Key", X))?.Value, Create(new XamlNode(c), inner));
                return;
            }
            if (current is IList && (prop == null || !prop.CanWrite || children.Count != 1 || !prop.PropertyType.IsInstanceOfType(Peek(children[0]))))
            {
                foreach (var c in children) ((IList)current).Add(Create(new XamlNode(c), ctx));
                return;
            }
            if (children.Count == 0)
            {
                SetMember(obj, type, propName, child.Value.Trim(), child, ctx);
                return;
            }
            var value = Create(new XamlNode(children[0]), ctx);
            if (dp != null && obj is DependencyObject) ((DependencyObject)obj).SetValue(dp, value);
            else if (prop != null) prop.SetValue(obj, value, null);
            else throw new XamlParseException("No property " + propName + " on " + type.Name);
        }

        /// <summary>An attached collection such as VisualStateManager.VisualStateGroups.</summary>
        private static void SetAttachedPropertyElement(DependencyObject obj, Type owner, string propName, XElement child, XamlContext ctx)
        {
            var getter = owner.GetMethod("Get" + propName, BindingFlags.Public | BindingFlags.Static);
            var current = getter?.Invoke(null, new object[] { obj }) as IList;
            if (current != null)
            {
                foreach (var c in child.Elements()) current.Add(Create(new XamlNode(c), ctx));
                return;
            }
            var dp = DependencyProperty.Find(owner, propName);
            if (dp == null) throw new XamlParseException("No attached property " + owner.Name + "." + propName);
            obj.SetValue(dp, Create(new XamlNode(child.Elements().First()), ctx));
        }

        private static object Peek(XElement el)
        {
            var t = ResolveType(el.Name, el);
            return t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null ? null : Activator.CreateInstance(t);
        }

        private static void PopulateSetter(Setter setter, XElement el, XamlContext ctx)
        {
            var p = el.Attribute("Property")?.Value;
            setter.Property = ResolveProperty(ctx.StyleTarget ?? typeof(FrameworkElement), p, el);
            if (setter.Property == null) throw new XamlParseException("No property " + p + " on " + ctx.StyleTarget);
            var v = el.Attribute("Value");
            if (v != null) setter.Value = ConvertAttribute(v.Value, setter.Property.PropertyType, el, ctx, null, null);
            var pe = el.Elements().FirstOrDefault(e => e.Name.LocalName == "Setter.Value");
            if (pe != null) setter.Value = Create(new XamlNode(pe.Elements().First()), ctx);
        }

        private static DependencyProperty ResolveProperty(Type type, string name, XElement el)
        {
            int dot = name.IndexOf('.');
            if (dot > 0) return DependencyProperty.Find(ResolveTypeName(name.Substring(0, dot), el), name.Substring(dot + 1));
            return DependencyProperty.Find(type, name);
        }

        private static void SetName(object obj, string name, XamlContext ctx)
        {
            ctx.Names[name] = obj;
            var p = obj.GetType().GetProperty("Name");
            if (p != null && p.CanWrite && p.PropertyType == typeof(string)) p.SetValue(obj, name, null);
        }

        private static void SetMember(object obj, Type type, string name, string value, XElement el, XamlContext ctx)
        {
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveTypeName(name.Substring(0, dot), el);
                var member = name.Substring(dot + 1);
                var adp = DependencyProperty.Find(owner, member);
                if (adp != null && obj is DependencyObject)
                {
                    var v = ConvertAttribute(value, adp.PropertyType, el, ctx, (DependencyObject)obj, adp);
                    if (v != Bound) ((DependencyObject)obj).SetValue(adp, v);
                    return;
                }
                var setter = owner.GetMethod("Set" + member, BindingFlags.Public | BindingFlags.Static);
                if (setter == null) throw new XamlParseException("No attached property " + name);
                setter.Invoke(null, new[] { obj, ConvertAttribute(value, setter.GetParameters()[1].ParameterType, el, ctx, null, null) });
                return;
            }
            var evt = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (evt != null && !(value.StartsWith("{")))
            {
                var root = ctx.Root;
                if (root == null) throw new XamlParseException("Event " + name + " needs a root object");
                var method = root.GetType().GetMethod(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (method == null) throw new XamlParseException("No handler " + value + " on " + root.GetType().Name);
                evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, root, method));
                return;
            }
            var dp = obj is DependencyObject ? DependencyProperty.Find(type, name) : null;
            var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if (dp != null && (prop == null || prop.DeclaringType.IsAssignableFrom(dp.OwnerType) || dp.OwnerType.IsAssignableFrom(prop.DeclaringType)))
            {
                var v = ConvertAttribute(value, dp.PropertyType, el, ctx, (DependencyObject)obj, dp);
                if (v != Bound) ((DependencyObject)obj).SetValue(dp, v);
                return;
            }
            if (prop == null) throw new XamlParseException("No member " + name + " on " + type.Name);
            var converted = ConvertAttribute(value, prop.PropertyType, el, ctx, null, null);
            if (converted != Bound) prop.SetValue(obj, converted, null);
        }

        /// <summary>Returned when a binding was attached instead of a value.</summary>
        private static readonly object Bound = new object();

        #endregion

        #region Markup extensions and values

        private static object ConvertAttribute(string value, Type type, XElement el, XamlContext ctx, DependencyObject target, DependencyProperty dp)
        {
            if (value.StartsWith("{}")) return ConvertValue(value.Substring(2), type);
            if (!value.StartsWith("{")) return type == typeof(Type) ? ResolveTypeName(value, el) : ConvertValue(value, type);
            var ext = ParseExtension(value, el, ctx);
            var binding = ext as Binding;
            if (binding != null)
            {
                if (target == null) return binding;
                FrameworkElement.AttachBinding(target, dp, binding);
                return Bound;
            }
            var tb = ext as TemplateBindingMarker;
            if (tb != null)
            {
                if (ctx.TemplatedParent == null || target == null) return Bound;
                var sdp = DependencyProperty.Find(ctx.TemplatedParent.GetType(), tb.Path);
                if (sdp == null) return Bound;
                var expr = new TemplateBindingExpression(ctx.TemplatedParent, sdp, target, dp);
                target.Bindings[dp] = expr;
                expr.Refresh();
                return Bound;
            }
            if (ext is string && type != typeof(string) && type != typeof(object)) return ConvertValue((string)ext, type);
            return ext;
        }

        private class TemplateBindingMarker { internal string Path; }

        /// <summary>Parses {StaticResource K}, {Binding ...}, {TemplateBinding P}, {x:Null}, {x:Type T}, {RelativeSource ...}.</summary>
        private static object ParseExtension(string text, XElement el, XamlContext ctx)
        {
            text = text.Trim();
            var inner = text.Substring(1, text.Length - 2).Trim();
            int sp = 0;
            while (sp < inner.Length && !char.IsWhiteSpace(inner[sp]) && inner[sp] != ',') sp++;
            var name = inner.Substring(0, sp);
            var rest = inner.Substring(sp).Trim();
            var args = SplitArgs(rest);
            switch (name)
            {
                case "StaticResource":
                    return FindResource(args[0].Trim(), ctx);
                case "x:Null":
                    return null;
                case "x:Type":
                    return ResolveTypeName(args[0].Trim(), el);
                case "TemplateBinding":
                    return new TemplateBindingMarker { Path = args[0].Trim() };
                case "RelativeSource":
                    return new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), args[0].Trim()));
                case "Binding":
                    var b = new Binding();
                    foreach (var arg in args)
                    {
                        int eq = TopLevelIndexOf(arg, '=');
                        if (eq < 0) { b.Path = new PropertyPath(arg.Trim()); continue; }
                        var key = arg.Substring(0, eq).Trim();
                        var val = arg.Substring(eq + 1).Trim();
                        object v = val.StartsWith("{") ? ParseExtension(val, el, ctx) : val;
                        // Keys other than the ones listed below are dropped without error, so
                        // ValidatesOnExceptions or NotifyOnValidationError have no effect in this
                        // stub. Silverlight's parser sets them on the Binding.
                        switch (key)
                        {
                            case "Path": b.Path = new PropertyPath((string)v); break;
                            case "Source": b.Source = v; break;
                            case "ElementName": b.ElementName = (string)v; break;
                            case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)v); break;
                            case "Converter": b.Converter = (IValueConverter)v; break;
                            case "ConverterParameter": b.ConverterParameter = v; break;
                            case "StringFormat": b.StringFormat = (string)v; break;
                            case "FallbackValue": b.FallbackValue = v; break;
                            case "TargetNullValue": b.TargetNullValue = v; break;
                            case "RelativeSource": b.RelativeSource = (RelativeSource)v; break;
                        }
                    }
                    return b;
            }
            throw new XamlParseException("Unknown markup extension " + name);
        }

        private static int TopLevelIndexOf(string s, char c)
        {
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}') depth--;
                else if (s[i] == c && depth == 0) return i;
            }
            return -1;
        }

        private static List<string> SplitArgs(string s)
        {
            var list = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}') depth--;
                else if (s[i] == ',' && depth == 0) { list.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            if (s.Length > start) list.Add(s.Substring(start));
            return list.Select(a => a.Trim()).Where(a => a.Length > 0).Select(a => a.Trim('\'')).ToList();
        }

        private static object FindResource(string key, XamlContext ctx)
        {
            foreach (var d in ctx.Resources) if (d.Contains(key)) return d[key];
            var app = Application.Current;
            if (app != null && app.Resources.Contains(key)) return app.Resources[key];
            throw new XamlParseException("No resource " + key);
        }

        internal static object ConvertValue(string s, Type type)
        {
            var u = Nullable.GetUnderlyingType(type);
            if (u != null) type = u;
            if (type == typeof(string) || type == typeof(object)) return s;
            if (type.IsEnum) return Enum.Parse(type, s.Trim(), true);
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, inv);
            if (type == typeof(int) || type == typeof(bool) || type == typeof(float) || type == typeof(long) || type == typeof(byte))
                return Convert.ChangeType(s, type, inv);
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            // Only the first number is read, so "1,2,3,4" gives a radius of 1 on every corner.
            // Silverlight accepts four values, one for each corner.
            if (type == typeof(CornerRadius)) return new CornerRadius(Numbers(s)[0]);
            if (type == typeof(Point)) { var n = Numbers(s); return new Point(n[0], n[1]); }
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), inv), GridUnitType.Star);
                return new GridLength(double.Parse(s, inv));
            }
            if (type == typeof(Color)) return ParseColor(s);
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(ParseColor(s));
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (typeof(ImageSource).IsAssignableFrom(type)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, inv);
            // Only time spans are parsed here, so "Forever" or "Automatic" makes TimeSpan.Parse
            // throw. Silverlight reads them as Duration.Forever and Duration.Automatic.
            if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(s, inv));
            if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(s, inv));
            if (type == typeof(FontFamily)) return new FontFamily(s);
            if (type == typeof(FontWeight)) return typeof(FontWeights).GetProperty(s).GetValue(null, null);
            if (type == typeof(FontStyle)) return typeof(FontStyles).GetProperty(s).GetValue(null, null);
            if (type == typeof(PropertyPath)) return new PropertyPath(s);
            if (type == typeof(CacheMode)) return new BitmapCache();
            // Every string gives Forever in this stub, so "3x" or "0:0:2" repeats without end.
            // Silverlight parses these as a repeat count or a total duration.
            if (type == typeof(RepeatBehavior)) return RepeatBehavior.Forever;
            if (type == typeof(System.Windows.Input.InputScope))
            {
                var scope = new System.Windows.Input.InputScope();
                scope.Names.Add(new System.Windows.Input.InputScopeName { NameValue = (System.Windows.Input.InputScopeNameValue)Enum.Parse(typeof(System.Windows.Input.InputScopeNameValue), s) });
                return scope;
            }
            throw new XamlParseException("Cannot convert '" + s + "' to " + type.Name);
        }

        private static double[] Numbers(string s)
        {
            return s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }

        internal static Color ParseColor(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                var h = s.Substring(1);
                if (h.Length == 6) h = "FF" + h;
                var v = uint.Parse(h, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new XamlParseException("Unknown colour " + s);
            return (Color)p.GetValue(null, null);
        }

        #endregion

        #region Types

        private static string ContentPropertyName(Type type)
        {
            var a = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault() as ContentPropertyAttribute;
            return a?.Name;
        }

        internal static Type ResolveTypeName(string qualified, XElement el)
        {
            var i = qualified.IndexOf(':');
            var ns = i < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(qualified.Substring(0, i));
            return ResolveType(XName.Get(i < 0 ? qualified : qualified.Substring(i + 1), ns?.NamespaceName ?? Presentation), el);
        }

        internal static Type ResolveType(XName name, XElement el)
        {
            var local = name.LocalName;
            var key = name.NamespaceName + "|" + local;
            return _types.GetOrAdd(key, _ =>
            {
                IEnumerable<string> namespaces;
                var ns = name.NamespaceName;
                if (ns == Presentation || ns == Silverlight || ns == "") namespaces = PresentationNamespaces;
                else if (ns == X) namespaces = new[] { "System" };
                else if (ns.StartsWith("clr-namespace:")) namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
                else throw new XamlParseException("Unknown XAML namespace " + ns);
                // This load context's own assemblies first (a host may load the app more than once).
                var own = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(XamlLoader).Assembly).Assemblies;
                foreach (var n in namespaces)
                    foreach (var asm in own.Concat(AppDomain.CurrentDomain.GetAssemblies()))
                    {
                        var t = asm.GetType(n + "." + local, false);
                        if (t != null) return t;
                    }
                throw new XamlParseException("Unknown type " + local + " in " + ns);
            });
        }

        #endregion
    }
}

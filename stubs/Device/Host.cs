// Stand-in for the phone that runs the app: it does what the phone OS does (reads the manifest,
// creates App, starts its lifetime objects, raises the lifetime events, navigates to the start
// page and runs the UI dispatcher), shows the screen as text and takes a user's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Device
{
    public class Host
    {
        private PhoneApplicationService _service;

        /// <summary>What launchers, tasks and message boxes showed, in order.</summary>
        public List<string> Log { get; } = new List<string>();
        /// <summary>Answers for the next message boxes (true = OK); with none left, OK.</summary>
        public Queue<bool> Answers { get; } = new Queue<bool>();
        /// <summary>Asked when a message box has no queued answer (the console reads one).</summary>
        public Func<string, bool> AskUser { get; set; }
        /// <summary>What the app sent to Omniture: "pageName hier1 prop35" per track().</summary>
        public List<string> Tracked { get; } = new List<string>();
        public Application App { get; private set; }
        public PhoneApplicationFrame Frame { get; private set; }
        public bool Ended { get; private set; }
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(600);

        public PhoneApplicationPage Page { get { return Frame?.Content as PhoneApplicationPage; } }

        /// <summary>Starts the app as the phone does, and waits until it settles.</summary>
        public void Start()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Microsoft.Phone.Info.DeviceExtendedProperties.Set("DeviceUniqueId", Encoding.ASCII.GetBytes("device-0001"));
            // The phone lets the app have its six connections at once; .NET's default of two per
            // host would queue the rest in arrival order, ahead of the app's own priorities.
            System.Net.ServicePointManager.DefaultConnectionLimit = NORROVIO.ScoreCenter.Services.WebRequestQueue.PhoneMaxConnections;
            Microsoft.Phone.Tasks.Launched.Shown += what =>
            {
                // The launched task takes the screen; the user then comes back to the page.
                Log.Add("[launched] " + what);
                Deployment.Current.Dispatcher.BeginInvoke(() => Frame.ReturnFromLauncher());
            };
            MessageBox.Answer = (text, caption, cancel) =>
            {
                var message = "[message] " + caption + (caption.Length > 0 && text.Length > 0 ? ": " : "") + text;
                Log.Add(message);
                bool ok = Answers.Count > 0 ? Answers.Dequeue() : AskUser == null || AskUser(message);
                return ok || !cancel ? MessageBoxResult.OK : MessageBoxResult.Cancel;
            };
            com.omniture.AppMeasurement.Tracked += m => Tracked.Add(m.pageName + " " + m.hier1 + " " + m.prop35);
            Deployment.Current.Dispatcher.RunPending();
            System.Windows.Threading.Dispatcher.PassCompleted += (s, e) => AfterPass();

            var appType = typeof(NORROVIO.ScoreCenter.App);
            var manifest = System.Xml.Linq.XElement.Parse(System.Windows.Markup.XamlLoader.ReadResource(appType.Assembly, "Properties/WMAppManifest.xml"));
            var startPage = manifest.Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;

            App = new NORROVIO.ScoreCenter.App();
            foreach (var service in App.ApplicationLifetimeObjects.OfType<IApplicationService>()) service.StartService(new ApplicationServiceContext());
            _service = PhoneApplicationService.Current;
            Frame = ((NORROVIO.ScoreCenter.App)App).RootFrame;
            _service.RaiseLaunching();
            Frame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            Settle();
        }

        /// <summary>After each dispatcher pass: a rendered frame and a layout pass.</summary>
        private void AfterPass()
        {
            CompositionTarget.RaiseRendering();
            LayoutPass.Run(App?.RootVisual);
            foreach (var p in Popup.Open.ToList()) LayoutPass.Run(p);
        }

        /// <summary>Runs the UI thread until the app has been idle for a moment.</summary>
        public void Settle()
        {
            Deployment.Current.Dispatcher.RunUntilIdle(Quiet, TimeSpan.FromSeconds(20));
            CheckEnded();
        }

        public void Wait(double seconds)
        {
            Deployment.Current.Dispatcher.RunFor(TimeSpan.FromSeconds(seconds));
            Settle();
        }

        private void CheckEnded()
        {
            if (Application.Terminated != null && !Ended)
            {
                Ended = true;
                Log.Add("[app ended] " + Application.Terminated.GetType().Name + ": " + Application.Terminated.Message);
            }
        }

        #region Input

        /// <summary>Runs one command (tap, hold, drag, check, type, back, away, wait, quit) and returns the screen.</summary>
        public string Do(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0].ToLowerInvariant();
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (verb)
            {
                case "tap": Input(() => Tap(arg)); break;
                case "hold": Input(() => Hold(arg)); break;
                case "check": Input(() => Check(arg)); break;
                case "drag":
                    var i = arg.LastIndexOf(' ');
                    Input(() => Drag(arg.Substring(0, i), arg.Substring(i + 1) == "up" ? -1 : 1));
                    break;
                case "type":
                    var t = arg.Split(new[] { ' ' }, 2);
                    Input(() => Type(t[0], t.Length > 1 ? t[1] : ""));
                    break;
                case "back": Back(); break;
                case "away": Away(); break;
                case "wait": Wait(double.Parse(arg, CultureInfo.InvariantCulture)); break;
                case "quit": Quit(); return "[closed]";
                default: throw new ArgumentException("Unknown command " + verb + " (tap, hold, drag, check, type, back, away, wait, quit)");
            }
            Settle();
            return Screen();
        }

        /// <summary>The Device's own answer for input it can't place on the screen.</summary>
        private class NotOnScreen : InvalidOperationException { public NotOnScreen(string message) : base(message) { } }

        /// <summary>Hands the input to the app on its UI thread, where a fault in the app's handling of
        /// it ends the app as any fault there does; the Device's own answer is thrown to the caller.</summary>
        private static void Input(Action input)
        {
            NotOnScreen answer = null;
            Deployment.Current.Dispatcher.BeginInvoke(() => { try { input(); } catch (NotOnScreen ex) { answer = ex; } });
            Deployment.Current.Dispatcher.RunPending();
            if (answer != null) throw answer;
        }

        public void Tap(string text)
        {
            var button = AppBarButtons().FirstOrDefault(b => Same(b.Text, text));
            if (button != null) { button.PerformClick(); return; }
            var hit = Find(text, true);
            foreach (var e in Ancestors(hit))
            {
                var ge = new System.Windows.Input.GestureEventArgs { OriginalSource = hit };
                e.RaiseTap(ge);
                var listener = e.GetValue(GestureService.GestureListenerProperty) as GestureListener;
                if (listener != null && listener.HasTap) { listener.RaiseTap(e); return; }
                if (e is ButtonBase) { ((ButtonBase)e).PerformClick(); return; }
                if (e is MenuItem) { ((MenuItem)e).PerformClick(); Ancestors(e).OfType<ContextMenu>().FirstOrDefault()?.Close(); return; }
                if (e is ToggleSwitch) { ((ToggleSwitch)e).Toggle(); return; }
                var pivot = e as Pivot;
                if (pivot != null && hit is PivotHeader) { pivot.SelectedIndex = ((PivotHeader)hit).Index; return; }
                var container = e as FrameworkElement;
                var selector = container?.VisualParent?.VisualParent as Selector ?? Ancestors(e).OfType<Selector>().FirstOrDefault(s => s.Containers.Contains(container));
                if (selector != null && selector.Containers.Contains(container)) { selector.SelectedIndex = selector.Containers.IndexOf(container); return; }
                var list = Ancestors(e).OfType<LongListSelector>().FirstOrDefault();
                if (list != null)
                {
                    var item = list.ItemElements.FirstOrDefault(kv => kv.Key == e);
                    if (item.Key != null) { list.SelectedItem = item.Value; return; }
                }
                if (ge.Handled) return;
            }
        }

        public void Hold(string text)
        {
            var hit = Find(text);
            foreach (var e in Ancestors(hit))
            {
                e.RaiseHold(new System.Windows.Input.GestureEventArgs { OriginalSource = hit });
                // The row under the finger: the element or what lies beneath it in the same panel.
                var menu = new[] { e }.Concat(e.VisualChildren).Select(ContextMenuService.GetContextMenu).FirstOrDefault(m => m != null);
                if (menu != null) { menu.Open(); return; }
                var listener = e.GetValue(GestureService.GestureListenerProperty) as GestureListener;
                listener?.RaiseHold(e);
            }
        }

        /// <summary>Drags the row showing the text one row up or down by its grip.</summary>
        public void Drag(string text, int direction)
        {
            var hit = Find(text);
            foreach (var e in Ancestors(hit))
            {
                var grip = Descendants(e).FirstOrDefault(d => d.GetValue(GestureService.GestureListenerProperty) != null && !(d is FrameworkElement fe && fe.Name == "ignored"));
                if (grip != null)
                {
                    ((GestureListener)grip.GetValue(GestureService.GestureListenerProperty)).RaiseDrag(grip, direction * 80);
                    return;
                }
            }
            throw new NotOnScreen("Nothing to drag at '" + text + "'");
        }

        public void Check(string text)
        {
            var hit = Find(text);
            foreach (var e in Ancestors(hit))
            {
                if (e is ToggleSwitch) { ((ToggleSwitch)e).Toggle(); return; }
                if (e is ToggleButton) { ((ToggleButton)e).PerformClick(); return; }
            }
            throw new NotOnScreen("No switch at '" + text + "'");
        }

        public void Type(string name, string text)
        {
            var target = Page?.FindName(name) ?? Roots().Select(r => (r as FrameworkElement)?.FindName(name)).FirstOrDefault(x => x != null);
            if (target is TextBox) ((TextBox)target).Text = text;
            else if (target is PasswordBox) ((PasswordBox)target).Password = text;
            else throw new NotOnScreen("No text box " + name);
        }

        /// <summary>The hardware back key; with nothing to go back to, the app closes.</summary>
        public void Back()
        {
            if (!Frame.BackKey()) Quit();
        }

        /// <summary>The user leaves the app and comes back after it was tombstoned.</summary>
        public void Away()
        {
            Frame.LeaveApp();
            _service.RaiseDeactivated();
            Settle();
            var state = Page?.State;
            _service.RaiseActivated();
            Frame.Restore(state ?? new Dictionary<string, object>());
            Settle();
        }

        /// <summary>A fault in a dispatched call, as the app's own faults arrive on the phone.</summary>
        public void Fault(string message)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException(message); });
            Settle();
        }

        public void Quit()
        {
            if (Ended) return;
            _service.RaiseClosing();
            Ended = true;
        }

        #endregion

        #region Screen

        /// <summary>Stands for a pivot header on the screen.</summary>
        private class PivotHeader : TextBlock { internal int Index; }

        private IEnumerable<UIElement> Roots()
        {
            if (App.RootVisual != null) yield return App.RootVisual;
            foreach (var p in Popup.Open.ToList()) yield return p;
        }

        private IEnumerable<ApplicationBarIconButton> AppBarButtons()
        {
            var bars = new List<IApplicationBar> { Page?.ApplicationBar };
            return bars.Where(b => b != null && b.IsVisible).SelectMany(b => b.Buttons.OfType<ApplicationBarIconButton>());
        }

        /// <summary>What the page and any open popup show, a line each.</summary>
        public string Screen()
        {
            var lines = new List<string>();
            foreach (var r in Roots()) Render(r, lines);
            var buttons = AppBarButtons().Select(b => "[" + b.Text + "]").ToList();
            if (buttons.Count > 0) lines.Add("app bar: " + string.Join(" ", buttons));
            return string.Join(Environment.NewLine, lines);
        }

        private static bool Shown(UIElement e) { return e.Visibility == Visibility.Visible && e.Opacity > 0; }

        private void Render(UIElement e, List<string> lines)
        {
            if (!Shown(e)) return;
            foreach (var item in Visible(e))
            {
                var text = TextOf(item.Key);
                if (text != null) lines.Add(text);
            }
        }

        /// <summary>The shown leaves in order, paired with what is shown.</summary>
        private IEnumerable<KeyValuePair<UIElement, string>> Visible(UIElement e)
        {
            if (!Shown(e)) yield break;
            var pivot = e as Pivot;
            if (pivot != null)
            {
                var headers = pivot.Containers.OfType<PivotItem>().Select((p, i) => i == pivot.SelectedIndex ? "*" + p.Header + "*" : p.Header?.ToString());
                yield return new KeyValuePair<UIElement, string>(new TextBlock { Text = "< " + string.Join(" | ", headers) + " >" }, null);
                var selected = pivot.SelectedContainer;
                if (selected != null) foreach (var v in Visible(selected)) yield return v;
                yield break;
            }
            if (e is TextBlock || e is TextBox || e is PasswordBox || e is Image || e is WebBrowser || e is MediaElement || e is ToggleSwitch || e is CheckBox || e is MenuItem)
            {
                yield return new KeyValuePair<UIElement, string>(e, null);
                if (!(e is CheckBox)) yield break;
            }
            // A grid shows its children row by row.
            var children = e is Grid ? e.VisualChildren.OrderBy(c => c is FrameworkElement f ? Grid.GetRow(f) : 0).ToList() : e.VisualChildren.ToList();
            foreach (var c in children) foreach (var v in Visible(c)) yield return v;
        }

        private static string TextOf(UIElement e)
        {
            var tb = e as TextBlock;
            if (tb != null) return string.IsNullOrEmpty(tb.Text) ? null : tb.Text;
            if (e is TextBox) return "[" + ((TextBox)e).Name + ": " + ((TextBox)e).Text + "]";
            if (e is PasswordBox) return "[" + ((PasswordBox)e).Name + ": " + new string('*', ((PasswordBox)e).Password.Length) + "]";
            if (e is WebBrowser) return ((WebBrowser)e).Shown;
            if (e is MenuItem) return ((MenuItem)e).Header?.ToString();
            if (e is MediaElement) return "[media " + ((MediaElement)e).Source + " " + ((MediaElement)e).CurrentState + "]";
            if (e is ToggleSwitch) return (((ToggleSwitch)e).IsChecked == true ? "[on] " : "[off] ") + ((ToggleSwitch)e).Header;
            if (e is CheckBox) return ((CheckBox)e).IsChecked == true ? "[x]" : "[ ]";
            var image = e as Image;
            if (image != null && (image.Source as BitmapSource)?.Opened == true)
            {
                var uri = (image.Source as BitmapImage)?.UriSource ?? image.GetValue(NORROVIO.ScoreCenter.Common.ImageCache.UriSourceProperty) as Uri;
                return uri == null ? "[image]" : "[image " + uri + "]";
            }
            return null;
        }

        /// <summary>The shown element whose text is the given one (the topmost: popups, then what is drawn last).</summary>
        private UIElement Find(string text, bool tappable = false)
        {
            var all = FindAll(text).ToList();
            var hit = tappable ? all.FirstOrDefault(Tappable) ?? all.FirstOrDefault() : all.FirstOrDefault();
            if (hit == null) throw new NotOnScreen("Nothing shows '" + text + "'");
            return hit;
        }

        /// <summary>Whether a finger on the element reaches something that acts on a tap.</summary>
        private static bool Tappable(UIElement hit)
        {
            return Ancestors(hit).Any(e => e is ButtonBase || e is MenuItem || e is ToggleSwitch || e is PivotHeader || e.HasTapHandler
                || e.GetValue(GestureService.GestureListenerProperty) is GestureListener l && l.HasTap
                || e is FrameworkElement fe && (fe.VisualParent?.VisualParent is Selector || Ancestors(e).OfType<LongListSelector>().Any(x => x.ItemElements.Any(kv => kv.Key == e))));
        }

        private IEnumerable<UIElement> FindAll(string text)
        {
            foreach (var root in Roots().Reverse())
            {
                foreach (var item in Visible(root).Reverse().ToList())
                {
                    var pivotLine = item.Key as TextBlock;
                    if (pivotLine != null && (pivotLine.Text ?? "").StartsWith("< ") && item.Key.VisualParent == null)
                    {
                        var pivot = Descendants(root).OfType<Pivot>().FirstOrDefault(p => Shown(p) && p.Containers.OfType<PivotItem>().Any(pi => Same(pi.Header?.ToString(), text)));
                        if (pivot != null)
                        {
                            var index = pivot.Containers.OfType<PivotItem>().ToList().FindIndex(pi => Same(pi.Header?.ToString(), text));
                            yield return new PivotHeaderHit(pivot, index, text);
                        }
                        continue;
                    }
                    var shown = TextOf(item.Key);
                    if (shown != null && (Same(shown, text) || Same((item.Key as ToggleSwitch)?.Header?.ToString(), text))) yield return item.Key;
                }
            }
        }

        /// <summary>A tap on a pivot header: the pivot is its only ancestor.</summary>
        private class PivotHeaderHit : PivotHeader
        {
            internal readonly Pivot Pivot;
            internal PivotHeaderHit(Pivot pivot, int index, string text) { Pivot = pivot; Index = index; Text = text; }
        }

        private static bool Same(string a, string b) { return a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase); }

        /// <summary>The element and its ancestors; none of them takes a tap when one takes no hits.</summary>
        private static IEnumerable<UIElement> Ancestors(UIElement e)
        {
            var hit = e as PivotHeaderHit;
            if (hit != null) return Ancestors(hit.Pivot).Any() ? new UIElement[] { hit, hit.Pivot } : new UIElement[0];
            var chain = new List<UIElement>();
            for (var x = e; x != null; x = x.VisualParent) chain.Add(x);
            return chain.All(x => x.IsHitTestVisible) ? chain : new List<UIElement>();
        }

        private static IEnumerable<UIElement> Descendants(UIElement e)
        {
            foreach (var c in e.VisualChildren)
            {
                yield return c;
                foreach (var d in Descendants(c)) yield return d;
            }
        }

        #endregion
    }
}

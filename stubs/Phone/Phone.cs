// The stand-in phone, in place of the Android host that no registry here serves: it starts App on
// the stand-in platform, shows the visible page as text and takes the user's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin_Layouts;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace StandInPhone
{
    public class Phone : IDisposable
    {
        static readonly TimeSpan m_WAIT = TimeSpan.FromSeconds(30);

        readonly UiThread ui = new UiThread();
        readonly Speaker speaker;
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly List<string> errors = new List<string>();
        Page shown;

        public App App { get; private set; }

        /// <summary>
        /// Starts the app with its storage and sounds in _dataDir.
        /// </summary>
        public Phone(string _dataDir)
        {
            Directory.CreateDirectory(_dataDir);
            speaker = new Speaker(_dataDir);

            Device.PlatformServices = new PlatformServices(ui);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new Storage(_dataDir));
            DependencyService.RegisterSingleton<ISpeaker>(speaker);
            // No alert dialog opens: each DisplayAlert is kept in this list, run refuses every
            // other command until answer picks one of its buttons, and the alert's task finishes
            // only then.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Add(alert));

            onUiThread(() => App = new App());
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            Application.ClearCurrent();
        }

        /// <summary>
        /// The page the user sees: the top modal page, else the menu while it is presented, else
        /// the current page of the navigation.
        /// </summary>
        public Page Visible
        {
            get
            {
                Page root = App.MainPage;
                if (root.Navigation.ModalStack.Count > 0)
                {
                    return root.Navigation.ModalStack.Last();
                }
                if (root is FlyoutPage flyout)
                {
                    return flyout.IsPresented ? flyout.Flyout : (flyout.Detail as NavigationPage)?.CurrentPage ?? flyout.Detail;
                }
                return (root as NavigationPage)?.CurrentPage ?? root;
            }
        }

        /// <summary>
        /// Carries out one command line and returns the screen after it.
        /// </summary>
        public string Do(string _line)
        {
            string[] words = _line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            string name = words.Length > 1 ? words[1] : "";
            string text = words.Length > 2 ? words[2] : "";
            string rest = words.Length > 1 ? _line.Trim().Substring(command.Length).Trim() : "";

            return act(() => run(command, name, text, rest));
        }

        /// <summary>
        /// Runs _step on the UI thread and returns what it said, if anything, over the screen.
        /// </summary>
        string act(Func<string> _step)
        {
            string said = null;
            onUiThread(() => said = _step());
            return (said == null ? "" : said + Environment.NewLine) + Screen();
        }

        /// <summary>
        /// Runs _action on the UI thread as a handler of the app would run, and returns the
        /// screen after it.
        /// </summary>
        public string Run(Action _action)
        {
            onUiThread(_action);
            return Screen();
        }

        string run(string _command, string _name, string _text, string _rest)
        {
            if (alerts.Count > 0 && _command != "answer")
            {
                return "An alert is open: answer it first.";
            }
            switch (_command)
            {
                case "tap":
                    return tap(_rest);
                case "type":
                case "fill":
                    var entry = find<Entry>(_name);
                    if (entry == null || !entry.IsEnabled)
                    {
                        return "No enabled entry " + _name + " on the screen.";
                    }
                    entry.Text = _text;
                    if (_command == "type")
                    {
                        // Only type sends Completed, as pressing Return would on a phone; fill
                        // sets the text alone.
                        entry.SendCompleted();
                    }
                    return null;
                case "toggle":
                    var toggle = find<Switch>(_name);
                    if (toggle == null || !toggle.IsEnabled)
                    {
                        return "No switch " + _name + " on the screen.";
                    }
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "menu":
                    if (!(App.MainPage is FlyoutPage menu) || App.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        return "No menu on the screen.";
                    }
                    menu.IsPresented = true;
                    return null;
                case "back":
                    return back();
                case "answer":
                    return answer(_rest);
                case "scan":
                    return scan(_rest, BarcodeFormat.CODE_39);
            }
            return "Commands: tap NAME|TEXT, type NAME TEXT, fill NAME TEXT, toggle NAME, menu, back, answer TEXT, scan TEXT, quit.";
        }

        string tap(string _nameOrText)
        {
            var button = find<Button>(_nameOrText);
            if (button != null)
            {
                if (!button.IsEnabled)
                {
                    return _nameOrText + " is disabled.";
                }
                button.SendClicked();
                return null;
            }
            var item = Visible.ToolbarItems.FirstOrDefault(t => same(t.Text, _nameOrText));
            if (item == null)
            {
                return "No " + _nameOrText + " to tap on the screen.";
            }
            ((IMenuItemController)item).Activate();
            return null;
        }

        string back()
        {
            Page root = App.MainPage;
            if (root.Navigation.ModalStack.Count > 0)
            {
                // As on Android, a modal page that does not handle Back is popped.
                if (!root.Navigation.ModalStack.Last().SendBackButtonPressed())
                {
                    root.Navigation.PopModalAsync();
                }
                return null;
            }
            return root.SendBackButtonPressed() ? null : "Back leaves the app; it stays open here.";
        }

        string answer(string _button)
        {
            AlertArguments alert = alerts.FirstOrDefault();
            if (alert == null || !(same(alert.Accept, _button) || same(alert.Cancel, _button)))
            {
                return "No alert button " + _button + " on the screen.";
            }
            alerts.Remove(alert);
            alert.SetResult(same(alert.Accept, _button));
            return null;
        }

        /// <summary>
        /// Holds a label of _text in _format before the camera, as the scan command does with
        /// Code 39, and returns the screen after it.
        /// </summary>
        public string Scan(string _text, BarcodeFormat _format)
        {
            return act(() => scan(_text, _format));
        }

        /// <summary>
        /// ZXing.Net's writer draws the label, and the open scanner page decodes the frame.
        /// </summary>
        string scan(string _text, BarcodeFormat _format)
        {
            if (!(Visible is ZXingScannerPage scanner))
            {
                return "The camera is not open.";
            }
            var writer = new BarcodeWriterPixelData { Format = _format, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 160, Margin = 10 } };
            var label = writer.Write(_text);
            scanner.OnCameraFrame(label.Pixels, label.Width, label.Height);
            return null;
        }

        /// <summary>
        /// Runs _action on the UI thread, then the queue until every async handler has ended or
        /// waits on the user (an open alert, the scanner).
        /// </summary>
        void onUiThread(Action _action)
        {
            SynchronizationContext before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(ui);
            ui.Thread = Thread.CurrentThread;
            try
            {
                safely(_action);
                while (true)
                {
                    (SendOrPostCallback, object) next;
                    // It waits for more work only while a counted async void handler runs and no
                    // alert or scanner needs the user; otherwise the loop ends once the queue is
                    // empty, where a device would just keep running.
                    bool waiting = ui.Running > 0 && alerts.Count == 0 && !(Visible is ZXingScannerPage);
                    if (ui.TryTake(waiting ? m_WAIT : TimeSpan.Zero, out next))
                    {
                        safely(() => next.Item1(next.Item2));
                    }
                    else if (!showVisible())
                    {
                        if (waiting)
                        {
                            // A handler still busy after 30 s is not stopped: it is reported, and
                            // its later callbacks run during the next command.
                            errors.Add("Still busy after " + m_WAIT.TotalSeconds + " s.");
                        }
                        break;
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
            }
        }

        void safely(Action _action)
        {
            try
            {
                _action();
            }
            catch (Exception ex)
            {
                errors.Add(ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the pages platform-enabled and, when the visible page has changed, sends
        /// Disappearing and Appearing. True when it did.
        /// </summary>
        bool showVisible()
        {
            Page root = App.MainPage;
            var pages = new List<Page> { root };
            pages.AddRange(root.Navigation.ModalStack);
            if (root is FlyoutPage flyout)
            {
                pages.Add(flyout.Flyout);
                pages.Add(flyout.Detail);
                pages.AddRange(flyout.Detail.Navigation.NavigationStack);
            }
            foreach (Page page in pages)
            {
                // With no renderers, each page reached here is marked platform-enabled by hand,
                // which a renderer does on a device.
                page.IsPlatformEnabled = true;
            }

            Page visible = Visible;
            if (visible == shown)
            {
                return false;
            }
            Page old = shown;
            shown = visible;
            // Disappearing and Appearing are sent only here, once the queue is empty, not during
            // the push or pop as on a device; a page that is pushed and covered or popped within
            // one command never gets Appearing.
            safely(() => old?.SendDisappearing());
            safely(() => visible.SendAppearing());
            return true;
        }

        /// <summary>
        /// The visible page as text.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            Page page = Visible;
            var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Select(f => (f.Name, Value: f.GetValue(page) as Element)).Where(f => f.Value != null)
                .GroupBy(f => f.Value).ToDictionary(g => g.Key, g => g.First().Name);

            screen.AppendLine("== " + page.Title + " ==" + string.Concat(page.ToolbarItems.Select(t => " [" + t.Text + "]")));
            if (page is ZXingScannerPage scanner && scanner.IsTorchOn)
            {
                screen.AppendLine("(torch on)");
            }
            show(page, names, screen);
            foreach (AlertArguments alert in alerts.Take(1))
            {
                screen.AppendLine("** " + alert.Title + ": " + alert.Message + " " + string.Concat(new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
            }
            foreach (string sound in speaker.Played)
            {
                screen.AppendLine("sound: " + sound);
            }
            foreach (string error in errors)
            {
                screen.AppendLine("!! " + error);
            }
            speaker.Played.Clear();
            errors.Clear();
            return screen.ToString();
        }

        static void show(Element _element, Dictionary<Element, string> _names, StringBuilder _screen)
        {
            if (_element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            string name = _names.TryGetValue(_element, out string n) ? "[" + n + "] " : "";
            string disabled = _element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (_element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    _screen.AppendLine(label.Text);
                    break;
                case Entry entry:
                    // A password entry shows one star per character, like the device's masked
                    // field.
                    string text = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text;
                    _screen.AppendLine(name + entry.Placeholder + ": " + text + disabled);
                    break;
                case Button button:
                    _screen.AppendLine(name + button.Text + disabled);
                    break;
                case Switch toggle:
                    _screen.AppendLine(name + (toggle.IsToggled ? "on" : "off") + disabled);
                    break;
                case ActivityIndicator busy when busy.IsRunning:
                    _screen.AppendLine("(busy)");
                    break;
            }
            foreach (Element child in _element.LogicalChildren)
            {
                show(child, _names, _screen);
            }
        }

        /// <summary>
        /// A visible element of the visible page by x:Name, else by text or placeholder.
        /// </summary>
        T find<T>(string _nameOrText) where T : Element
        {
            Page page = Visible;
            var field = page.GetType().GetField(_nameOrText, BindingFlags.Instance | BindingFlags.NonPublic);
            var all = new List<T>();
            collect(page, all);
            return all.FirstOrDefault(e => e == field?.GetValue(page))
                ?? all.FirstOrDefault(e => same((e as Button)?.Text ?? (e as Entry)?.Placeholder, _nameOrText));
        }

        static void collect<T>(Element _element, List<T> _found) where T : Element
        {
            if (_element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (_element is T match)
            {
                _found.Add(match);
            }
            foreach (Element child in _element.LogicalChildren)
            {
                collect(child, _found);
            }
        }

        static bool same(string _a, string _b) => _a != null && string.Equals(_a.Trim(), _b.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}

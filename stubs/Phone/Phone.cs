// Stand-in for the Android device and Xamarin.Forms' Android renderer: it starts the activity marked
// MainLauncher in TelveRa.Android on one main loop, shows the screen as text and works it by typed commands
// (../shared/PLAN.md). Usable as a library: AndroidPhone.Start(), Send(command), Screen().
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Activity = Android.App.Activity;
using ActivityAttribute = Android.App.ActivityAttribute;
using BarcodeScanner.Mobile;
using Microcharts.Forms;
using Xamarin;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Phone
{
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;
        public string Crash;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        /// <summary>
        /// Unlike SynchronizationContext.Send, which runs the callback before it returns, this only
        /// queues the callback, so the caller carries on before it has run.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => Post(d, state);
        /// <summary>
        /// The base class does nothing in these two; here they count the async void methods started
        /// under this context, and Run takes a count of zero to mean every handler has finished.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        // Runs the loop until every handler has finished or waits for the user, or the time is up.
        public void Run(Action action, Func<bool> ready, TimeSpan limit)
        {
            SynchronizationContext previous = Current;
            SetSynchronizationContext(this);
            try
            {
                if (action != null) Post(_ => action(), null);
                DateTime end = DateTime.UtcNow + limit;
                while (Crash == null && !DeviceHost.QuitRequested && DateTime.UtcNow < end)
                {
                    if (queue.TryTake(out var item, 0)) { Execute(item); continue; }
                    bool waiting = DeviceHost.Dialogs.Count > 0 || DeviceHost.Popup != null;
                    if (ready() && (operations == 0 || waiting)) break;
                    if (queue.TryTake(out item, 20)) Execute(item);
                }
            }
            finally { SetSynchronizationContext(previous); }
        }

        void Execute((SendOrPostCallback callback, object state) item)
        {
            // An exception from a posted callback becomes the Crash text and stops Run, where
            // Android would end the app's process on an unhandled exception on its main thread.
            try { item.callback(item.state); }
            catch (Exception e) { Crash = e.ToString(); }
        }
    }

    public sealed class AndroidPhone
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(120);
        readonly MainLoop loop = new MainLoop();
        readonly StringBuilder notes = new StringBuilder();
        bool asleep;

        public bool Ended => loop.Crash != null || DeviceHost.QuitRequested;
        public Application App => DeviceHost.App;

        public static AndroidPhone Start(string dataDir)
        {
            // ko-KR as the app's Android devices format it (Mono's culture data): dates as yyyy-MM-dd.
            var korean = new CultureInfo("ko-KR");
            korean.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = korean;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = korean;
            Assembly android = Assembly.Load("TelveRa.Android");
            ResetStatics(android, typeof(TelveRa.App).Assembly);
            DeviceHost.Reset();
            Application.Current = null;
            DeviceHost.DataDir = dataDir;
            var phone = new AndroidPhone();
            DeviceHost.Post = action => phone.loop.Post(_ => action(), null);
            Type launcher = android.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            phone.loop.Run(() => Activity.Launch(launcher), () => DeviceHost.App != null, Limit);
            return phone;
        }

        // A new process of the app: its static fields start again from the values they had at the first start.
        static Dictionary<FieldInfo, object> initialStatics;

        static void ResetStatics(params Assembly[] assemblies)
        {
            if (initialStatics == null)
            {
                List<Type> types = assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains('<')).ToList();
                foreach (Type type in types) RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                initialStatics = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
            }
            foreach (KeyValuePair<FieldInfo, object> field in initialStatics)
                field.Key.SetValue(null, field.Value is System.Collections.ICollection ? Activator.CreateInstance(field.Value.GetType()) : field.Value);
        }

        public string Send(string command)
        {
            if (Ended) return Screen();
            string[] words = command.Trim().Split(new[] { ' ' }, 2);
            string verb = words[0], rest = words.Length > 1 ? words[1] : "";
            loop.Run(() => Do(verb, rest), () => true, Limit);
            return Screen();
        }

        void Do(string verb, string rest)
        {
            if (verb == "quit") { App?.SendSleep(); DeviceHost.QuitRequested = true; return; }
            if (asleep) { asleep = false; App.SendResume(); }
            Dialog dialog = DeviceHost.Dialogs.FirstOrDefault();
            if (dialog != null)
            {
                if (verb == "yes") dialog.Close(dialog.IsPrompt ? dialog.Text ?? "" : "yes");
                else if (verb == "no" || verb == "back") dialog.Close(null);
                else if (verb == "answer" && dialog.IsPrompt) dialog.Close(rest);
                else notes.AppendLine("! answer the dialog first (yes, no" + (dialog.IsPrompt ? ", answer TEXT)" : ")"));
                return;
            }
            switch (verb)
            {
                case "yes": case "no": case "answer": notes.AppendLine("! no dialog is open"); return;
                case "back": Back(); return;
                case "scan":
                    CameraView camera = Visible().OfType<CameraView>().FirstOrDefault();
                    if (camera == null) notes.AppendLine("! no camera on screen"); else camera.Read(rest);
                    return;
            }
            // X may hold spaces: the longest run of leading words that names something, then the argument.
            string name = rest, arg = "";
            string[] words = rest.Split(' ');
            if (verb == "type" || verb == "pick" || verb == "slide")
                for (int i = words.Length - 1; i >= 1; i--)
                    if (Find(string.Join(" ", words.Take(i))) != null) { name = string.Join(" ", words.Take(i)); arg = string.Join(" ", words.Skip(i)); break; }
            Element target = Find(name);
            if (target == null) { notes.AppendLine("! nothing named " + name + " on screen"); return; }
            switch (verb)
            {
                case "tap": Tap(target); break;
                case "type" when target is Entry entry:
                    entry.Focus();
                    entry.Text = arg.Length > entry.MaxLength ? arg.Substring(0, entry.MaxLength) : arg;
                    entry.Unfocus();
                    break;
                case "enter" when target is Entry entry: entry.SendCompleted(); break;
                case "pick" when target is ItemsView list && int.TryParse(arg, out int row) && row >= 0 && row < list.Items.Count:
                    if (list is CollectionView cv && cv.SelectionMode == SelectionMode.None) notes.AppendLine("! " + name + " takes no selection");
                    else list.SelectedItem = list.Items[row];
                    break;
                case "more" when target is CollectionView collection:
                    if (collection.RemainingItemsThreshold >= 0) collection.SendRemainingItemsThresholdReached();
                    break;
                case "refresh":
                    RefreshView refresh = Ancestors(target).OfType<RefreshView>().FirstOrDefault();
                    if (refresh == null) notes.AppendLine("! " + name + " can't be pulled"); else refresh.IsRefreshing = true;
                    break;
                case "slide" when target is Slider slider && double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double value):
                    slider.Value = value;
                    break;
                default: notes.AppendLine("! can't " + verb + " " + name); break;
            }
        }

        void Tap(Element target)
        {
            if (target is Button button)
            {
                if (!button.IsEnabled) notes.AppendLine("! " + button.Text + " is disabled");
                button.SendClicked();
                return;
            }
            if (target is RadioButton radio) { radio.IsChecked = true; return; }
            View tappable = Ancestors(target).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            if (tappable == null || !tappable.IsEnabled) { notes.AppendLine("! nothing happens"); return; }
            foreach (TapGestureRecognizer tap in tappable.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(tappable);
        }

        void Back()
        {
            if (DeviceHost.Popup != null)
            {
                if (DeviceHost.Popup.IsLightDismissEnabled) DeviceHost.ClosePopup(null);
                return;
            }
            Page page = App?.ShownPage;
            if (page == null || page.SendBackButtonPressed()) return;
            if (App.ModalStack.Contains(page)) page.Navigation.PopAsync();
            else
            {
                // Nothing took the back button on the first page: Android puts the app in the background.
                asleep = true;
                App.SendSleep();
                notes.AppendLine("(the app is in the background; the next command brings it back)");
            }
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (Element e = element; e != null; e = e.Parent) yield return e;
        }

        IEnumerable<Element> Roots()
        {
            if (DeviceHost.Popup != null) return new Element[] { DeviceHost.Popup };
            return App?.ShownPage == null ? new Element[0] : new Element[] { App.ShownPage };
        }

        IEnumerable<Element> Visible() => Roots().SelectMany(Walk);

        static IEnumerable<Element> Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            IEnumerable<Element> children = element is ItemsView list ? list.Rows.Where(r => r != null) : element.LogicalChildren;
            foreach (Element child in children.ToList())
                foreach (Element e in Walk(child)) yield return e;
        }

        // An element's name: its StyleId, else the field of the page or control that holds it.
        static Dictionary<Element, string> Names(IEnumerable<Element> elements)
        {
            var names = new Dictionary<Element, string>();
            List<Element> all = elements.ToList();
            foreach (Element owner in all)
                for (Type t = owner.GetType(); t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(owner) is Element e && !names.ContainsKey(e)) names[e] = field.Name;
            foreach (Element e in all)
                if (e.StyleId != null) names[e] = e.StyleId;
            return names;
        }

        Element Find(string name)
        {
            List<Element> visible = Visible().ToList();
            Dictionary<Element, string> names = Names(visible);
            return visible.FirstOrDefault(e => names.TryGetValue(e, out string n) && n == name) ?? visible.FirstOrDefault(e => Shown(e) == name);
        }

        static string Shown(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text;
                case Button button: return button.Text;
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                case RadioButton radio: return radio.Content?.ToString();
                case Image image: return image.Source?.ToString();
                default: return null;
            }
        }

        public string Screen()
        {
            var screen = new StringBuilder(notes.ToString());
            notes.Clear();
            if (loop.Crash != null) return screen.Append("CRASH: ").AppendLine(loop.Crash).ToString();
            if (DeviceHost.QuitRequested) return screen.AppendLine("(the app has quit)").ToString();
            Page page = App?.ShownPage;
            if (page != null)
            {
                screen.AppendLine("=== " + page.GetType().Name + " ===" + (App.ModalStack.Contains(page) ? " (modal)" : ""));
                Render(page, screen);
            }
            if (DeviceHost.Popup != null)
            {
                screen.AppendLine("--- popup " + DeviceHost.Popup.GetType().Name + " ---");
                Render(DeviceHost.Popup, screen);
            }
            foreach (string toast in DeviceHost.Toasts) screen.AppendLine("toast: " + toast);
            DeviceHost.Toasts.Clear();
            Dialog dialog = DeviceHost.Dialogs.FirstOrDefault();
            if (dialog != null && dialog.IsPrompt) screen.AppendLine("PROMPT " + dialog.Title + ": " + dialog.Message);
            else if (dialog != null) screen.AppendLine("ALERT " + dialog.Title + ": " + dialog.Message + " [" + string.Join("/", new[] { dialog.Accept, dialog.Cancel }.Where(b => b != null)) + "]");
            foreach (string opened in DeviceHost.Opened) screen.AppendLine(opened);
            DeviceHost.Opened.Clear();
            return screen.ToString();
        }

        static void Render(Element root, StringBuilder screen)
        {
            List<Element> visible = Walk(root).ToList();
            Dictionary<Element, string> names = Names(visible);
            var rows = new HashSet<Element>(visible.OfType<ItemsView>().SelectMany(l => l.Rows.Where(r => r != null).SelectMany(Walk)));
            foreach (Element e in visible.Where(e => !rows.Contains(e)))
            {
                string tag = names.TryGetValue(e, out string n) ? " [" + n + "]" : "";
                switch (e)
                {
                    case Label label: screen.AppendLine("Label: " + label.Text); break;
                    case Entry entry:
                        string text = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                        screen.AppendLine("Entry" + tag + ": \"" + text + "\" (" + entry.Placeholder + ")");
                        break;
                    case Button button: screen.AppendLine("Button" + tag + ": " + button.Text + (button.IsEnabled ? "" : " (disabled)")); break;
                    case Image image: screen.AppendLine("Image" + tag + ": " + (image.Source?.ToString() ?? "(blank)")); break;
                    case RadioButton radio: screen.AppendLine("RadioButton" + tag + ": (" + (radio.IsChecked ? "x" : " ") + ") " + radio.Content); break;
                    case Slider slider: screen.AppendLine("Slider" + tag + ": " + slider.Value.ToString(CultureInfo.InvariantCulture)); break;
                    case CameraView camera:
                        screen.AppendLine("Camera" + tag + ": " + (camera.IsScanning ? "scanning" : "stopped") + ", " + camera.CameraFacing.ToString().ToLower()
                            + ", torch " + (camera.TorchOn ? "on" : "off") + ", zoom " + camera.Zoom.ToString("0.0#", CultureInfo.InvariantCulture));
                        break;
                    case ChartView chart:
                        screen.AppendLine("Chart" + tag + ": " + string.Join(" | ", chart.Chart?.Entries?.Select(c => c.Label + " " + c.ValueLabel?.Trim()) ?? new string[0]));
                        break;
                    case ItemsView list:
                        screen.AppendLine("List" + tag + ":");
                        if (list.Items.Count == 0) screen.AppendLine("  " + ((list as CollectionView)?.EmptyView ?? "(empty)"));
                        for (int i = 0; i < list.Items.Count; i++)
                        {
                            Element row = list.Rows[i];
                            string cells = row == null ? list.Items[i]?.ToString() : string.Join(" | ", Walk(row).Select(Shown).Where(s => s != null));
                            screen.AppendLine("  " + i + ": " + cells);
                        }
                        break;
                }
            }
        }
    }

    static class Program
    {
        static int Main()
        {
            string data = Environment.GetEnvironmentVariable("PHONE_DATA")
                ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelveRa.Phone");
            AndroidPhone phone = AndroidPhone.Start(data);
            Console.Write(phone.Screen());
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("> " + line);
                Console.Write(phone.Send(line));
            }
            return phone.Ended && !DeviceHost.QuitRequested ? 1 : 0;
        }
    }
}

// Stand-in for the phone and its Xamarin.Forms renderer: creates Spicy's App on one main loop,
// shows the current page as text and acts on it the way a user's touch would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Text;
using System.Threading;
using Meltezo.App.Controls;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleHost
{
    public class PhoneHost : IDisposable
    {
        private readonly EventLoopScheduler _loop;
        private Thread _loopThread;
        private NavigationPage _navigation;
        private Page _shownPage;
        private AlertArguments _alert;

        public PhoneHost()
        {
            _loop = new EventLoopScheduler(start => _loopThread = new Thread(start) { Name = "Main", IsBackground = true });
        }

        /// <summary>
        /// The app's App, once started.
        /// </summary>
        public Application App { get; private set; }

        /// <summary>
        /// Sets up the platform, creates the app and gives its first screen.
        /// </summary>
        public string Start()
        {
            ThreadPool.GetAvailableThreads(out var idleBefore, out _);
            Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(_loop, () => _loopThread);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                RxApp.MainThreadScheduler = _loop;
                RxApp.DefaultExceptionHandler = System.Reactive.Observer.Create<Exception>(e => Console.Error.WriteLine("Unhandled: " + e));
                // A page's DisplayAlert sends this message. A phone would open a dialog; this host
                // only keeps the request, a newer one replacing an older one, until an accept or
                // cancel command answers it.
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, alert) => _alert = alert);

                App = new Spicy.App.App();
                _navigation = (NavigationPage)App.MainPage;
                _navigation.IsPlatformEnabled = true;
                _navigation.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(NavigationPage.CurrentPage)) ShowCurrentPage();
                };
                ShowCurrentPage();
            });
            return Settle(idleBefore);
        }

        /// <summary>
        /// Runs one command line and gives the screen once its effects have settled.
        /// </summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0] : string.Empty;
            var name = parts.Length > 1 ? parts[1] : null;
            var rest = parts.Length > 2 ? parts[2] : null;
            string message = null;
            ThreadPool.GetAvailableThreads(out var idleBefore, out _);
            if (verb == "wait")
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(name ?? "1", System.Globalization.CultureInfo.InvariantCulture)));
            }
            else if (verb != "show")
            {
                message = Invoke(() => Act(verb, name, rest));
            }
            var screen = Settle(idleBefore);
            return message == null ? screen : message + Environment.NewLine + screen;
        }

        /// <summary>
        /// Closes the app as the phone would: its page disappears and alerts no longer reach the host.
        /// </summary>
        public void Dispose()
        {
            Invoke(() =>
            {
                _shownPage?.SendDisappearing();
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            });
        }

        private string Act(string verb, string name, string text)
        {
            switch (verb)
            {
                case "accept":
                case "cancel":
                    if (_alert == null) return "no alert here";
                    var alert = _alert;
                    _alert = null;
                    alert.SetResult(verb == "accept");
                    return null;
                case "back":
                    _navigation.SendBackButtonPressed();
                    return null;
            }

            if (name == null) return "unknown command: " + verb;
            var screen = Walk(_shownPage);
            if (!screen.Elements.TryGetValue(name, out var target)) return $"no {name} here";
            if (target is VisualElement { IsEnabled: false } || target is MenuItem { IsEnabled: false }) return $"{name} is disabled";

            switch (verb, target)
            {
                // A real ListView tap selects the row and raises ItemTapped. Here neither happens:
                // the tap clicks the first Button or ImageButton inside the row, and a row without
                // one gives a message instead.
                case ("tap", ListView list):
                    var items = (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
                    if (!int.TryParse(text, out var row) || row < 0 || row >= items.Count) return $"no row {text} in {name}";
                    var cell = Row(list, items[row]);
                    switch (Descendants(cell.View).FirstOrDefault(x => x is Button || x is ImageButton))
                    {
                        case Button rowButton: rowButton.SendClicked(); break;
                        case ImageButton rowImageButton: rowImageButton.SendClicked(); break;
                        default: return $"nothing to tap in row {row}";
                    }
                    return null;
                case ("tap", Button button):
                    button.SendClicked();
                    return null;
                case ("tap", ImageButton imageButton):
                    imageButton.SendClicked();
                    return null;
                case ("tap", ToolbarItem toolbarItem):
                    ((IMenuItemController)toolbarItem).Activate();
                    return null;
                case ("tap", TapGestureRecognizer tap):
                    tap.SendTapped(screen.Owners[tap]);
                    return null;
                case ("swipe", SwipeGestureRecognizer swipe):
                    swipe.SendSwiped(screen.Owners[swipe], swipe.Direction);
                    return null;
                case ("type", FormEntry formEntry):
                    // The whole text is set at once, so the entry sees one change rather than one
                    // per keystroke as on a phone.
                    formEntry.Text = text ?? string.Empty;
                    return null;
                case ("type", Entry entry):
                    entry.Text = text ?? string.Empty;
                    return null;
                case ("toggle", Switch toggle):
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case ("pick", Picker picker):
                    var index = picker.Items.IndexOf(text);
                    if (index < 0) return $"no {text} in {name}";
                    picker.SelectedIndex = index;
                    return null;
                default:
                    return $"cannot {verb} {name}";
            }
        }

        /// <summary>
        /// Tells pages when they are shown or hidden, as a renderer would.
        /// </summary>
        private void ShowCurrentPage()
        {
            var page = _navigation.CurrentPage;
            if (page == _shownPage) return;
            _shownPage?.SendDisappearing();
            _shownPage = page;
            if (page == null) return;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        /// <summary>
        /// Renders the screen every 50 ms until, for 300 ms, it stays the same and the thread pool,
        /// where saves and loads run, is no busier than before the command; 3 s at most.
        /// </summary>
        private string Settle(int idleBefore)
        {
            string last = null, screen = null;
            var stable = 0;
            for (var i = 0; i < 60 && stable < 6; i++)
            {
                Thread.Sleep(50);
                screen = Invoke(Render);
                ThreadPool.GetAvailableThreads(out var idle, out _);
                stable = screen == last && idle >= idleBefore && ThreadPool.PendingWorkItemCount == 0 ? stable + 1 : 0;
                last = screen;
            }
            return screen;
        }

        private string Render()
        {
            var page = _shownPage;
            if (page == null) return "== (no page) ==";
            var screen = Walk(page);
            var text = new StringBuilder();
            text.AppendLine($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ==");
            foreach (var line in screen.Lines) text.AppendLine(line);
            if (_alert != null)
            {
                text.AppendLine($"Alert: {_alert.Title}: {_alert.Message} [{_alert.Accept}/{_alert.Cancel}]");
            }
            return text.ToString().TrimEnd();
        }

        private class Screen
        {
            public readonly List<string> Lines = new List<string>();
            public readonly Dictionary<string, object> Elements = new Dictionary<string, object>();
            public readonly Dictionary<IGestureRecognizer, View> Owners = new Dictionary<IGestureRecognizer, View>();
        }

        /// <summary>
        /// The page's visible elements in layout order, with the names its XAML gives them.
        /// </summary>
        private Screen Walk(Page page)
        {
            var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Select(field => (Name: field.Name, Value: field.GetValue(page)))
                .Where(x => x.Value != null)
                .GroupBy(x => x.Value)
                .ToDictionary(x => x.Key, x => x.First().Name);
            var screen = new Screen();

            void Add(object element, string kind, string value, bool enabled = true)
            {
                names.TryGetValue(element, out var name);
                if (name != null) screen.Elements[name] = element;
                screen.Lines.Add($"{kind}{(name == null ? string.Empty : " " + name)}{(value == null ? string.Empty : ": " + value)}{(enabled ? string.Empty : " (disabled)")}");
            }

            foreach (var item in page.ToolbarItems)
            {
                Add(item, "Toolbar", item.Text, item.IsEnabled);
            }

            void Visit(Element element)
            {
                if (element is VisualElement { IsVisible: false }) return;
                switch (element)
                {
                    case FormEntry formEntry:
                        if (!string.IsNullOrEmpty(formEntry.Title)) screen.Lines.Add("Label: " + formEntry.Title);
                        Add(formEntry, "Entry", formEntry.Text ?? string.Empty, formEntry.IsEnabled);
                        if (!string.IsNullOrEmpty(formEntry.ErrorText)) Add(formEntry, "Error", formEntry.ErrorText);
                        break;
                    case ErrorLabel errorLabel:
                        Add(errorLabel, "Error", errorLabel.ErrorText);
                        break;
                    case Label label:
                        if (!string.IsNullOrEmpty(label.Text) || names.ContainsKey(label)) Add(label, "Label", label.Text ?? string.Empty);
                        break;
                    case Button button:
                        Add(button, "Button", string.IsNullOrWhiteSpace(button.Text) ? (button.ImageSource as FileImageSource)?.File : button.Text, button.IsEnabled);
                        break;
                    case ImageButton imageButton:
                        Add(imageButton, "ImageButton", (imageButton.Source as FileImageSource)?.File, imageButton.IsEnabled);
                        break;
                    case Image image:
                        Add(image, "Image", (image.Source as FileImageSource)?.File);
                        break;
                    case Entry entry:
                        Add(entry, "Entry", entry.Text ?? string.Empty, entry.IsEnabled);
                        break;
                    case Switch toggle:
                        Add(toggle, "Switch", toggle.IsToggled ? "on" : "off", toggle.IsEnabled);
                        break;
                    case Picker picker:
                        Add(picker, "Picker", picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(" + picker.Title + ")", picker.IsEnabled);
                        break;
                    case ListView list:
                        Add(list, "List", null);
                        var row = 0;
                        foreach (var item in (IEnumerable)list.ItemsSource ?? Array.Empty<object>())
                        {
                            var texts = Descendants(Row(list, item).View).OfType<Label>().Where(x => x.IsVisible).Select(x => x.Text);
                            screen.Lines.Add($"  [{row++}] {string.Join(" | ", texts)}");
                        }
                        break;
                    default:
                        foreach (var child in ((IElementController)element).LogicalChildren) Visit(child);
                        break;
                }

                if (element is View view)
                {
                    foreach (var recognizer in view.GestureRecognizers)
                    {
                        var command = (recognizer as SwipeGestureRecognizer)?.Command ?? (recognizer as TapGestureRecognizer)?.Command;
                        screen.Owners[recognizer] = view;
                        Add(recognizer, recognizer is SwipeGestureRecognizer ? "Swipe" : "Tap", null, command?.CanExecute(null) ?? true);
                    }
                }
            }

            if (page is ContentPage { Content: not null } contentPage) Visit(contentPage.Content);
            return screen;
        }

        /// <summary>
        /// A list row as the list's template makes it, showing the item.
        /// </summary>
        private static ViewCell Row(ListView list, object item)
        {
            // A renderer keeps the cells it shows, but here each call builds a new cell from the
            // template. A row's views therefore share no state between commands, and a template
            // that does not make a ViewCell throws on the cast.
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.Parent = list;
            cell.BindingContext = item;
            return cell;
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>
        /// Runs on the main loop and waits for the answer.
        /// </summary>
        private T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == _loopThread) return func();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            _loop.Schedule(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null) throw new InvalidOperationException(error.Message, error);
            return result;
        }

        private void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>
        /// Keeps the main loop alive when work posted to it fails, and reports the failure.
        /// </summary>
        internal static T Guard<T>(Func<T> func)
        {
            try { return func(); }
            catch (Exception e) { Console.Error.WriteLine("Unhandled: " + e); return default; }
        }

        internal static void Guard(Action action) => Guard<object>(() => { action(); return null; });
    }
}

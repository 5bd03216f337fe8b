// Part of the Xamarin.Forms platform for this machine (what the Android head's renderer does):
// starts the platform and the app, shows pages (enables them and sends Appearing/Disappearing),
// hands alerts, action sheets and popups to the host, presses back, sends start/sleep/resume.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Headless
{
    public static class HeadlessPlatform
    {
        private static readonly object Lock = new object();
        private static readonly List<HeadlessDialog> PendingDialogs = new List<HeadlessDialog>();
        private static readonly List<Exception> UnhandledErrors = new List<Exception>();
        private static MainThread _main;
        private static List<Page> _shown = new List<Page>();
        private static int _refreshQueued;

        public static event EventHandler<Page> PageShown;
        public static event EventHandler<Page> PopupShown;
        public static event EventHandler<HeadlessDialog> DialogShown;
        public static event Action<string> Message;

        // Sets up Xamarin.Forms for this machine; safe to call more than once.
        public static void Init()
        {
            lock (Lock)
            {
                if (_main != null)
                    return;
                _main = new MainThread();
                _main.Error += e =>
                {
                    lock (Lock)
                        UnhandledErrors.Add(e);
                    Report("Unhandled exception on the main thread: " + e);
                };
                Device.PlatformServices = new HeadlessPlatformServices(_main);
                Device.SetIdiom(TargetIdiom.Phone);
                Device.Info = new HeadlessDeviceInfo();
                DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(Lock, Page.AlertSignalName, (page, args) => Show(new HeadlessDialog(page, args)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Lock, Page.ActionSheetSignalName, (page, args) => Show(new HeadlessDialog(page, args)));
                PopupNavigation.Instance.Pushed += (sender, popup) => PopupShown?.Invoke(null, popup);
            }
        }

        // Creates the app on the main thread, shows its main page and sends it start. Dialogs,
        // popups and errors left from an app started before are dropped.
        public static T Start<T>(Func<T> createApp) where T : Application
        {
            Init();
            lock (Lock)
            {
                PendingDialogs.Clear();
                UnhandledErrors.Clear();
            }
            return Invoke(() =>
            {
                PopupNavigation.Instance.PopAllAsync(false);
                var app = createApp();
                app.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) QueueRefresh(); };
                app.DescendantAdded += (sender, e) => { if (e.Element is Page) QueueRefresh(); };
                app.DescendantRemoved += (sender, e) => { if (e.Element is Page) QueueRefresh(); };
                app.ModalPushed += (sender, e) => QueueRefresh();
                app.ModalPopped += (sender, e) => QueueRefresh();
                app.SendStart();
                Refresh();
                return app;
            });
        }

        public static void Sleep() => Invoke(() => Application.Current.SendSleep());

        public static void Resume() => Invoke(() => Application.Current.SendResume());

        // The page shown now under any popups: the top modal page or the main page, followed
        // through navigation pages, master/detail pages and tabs.
        public static Page CurrentPage => ShownPages().LastOrDefault();

        public static IReadOnlyList<Page> Popups => PopupNavigation.Instance.PopupStack;

        // Alerts and action sheets shown and not answered yet, oldest first.
        public static IReadOnlyList<HeadlessDialog> Dialogs
        {
            get { lock (Lock) return PendingDialogs.ToList(); }
        }

        // Exceptions that reached the main thread unhandled (the phone would crash on these).
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (Lock) return UnhandledErrors.ToList(); }
        }

        public static bool IsMainThread => _main.IsCurrent;

        public static void BeginInvoke(Action work) => _main.Enqueue(work);

        // Runs work on the main thread and waits for it; exceptions are rethrown to the caller.
        public static void Invoke(Action work) => _main.Invoke(work);

        public static T Invoke<T>(Func<T> work)
        {
            var result = default(T);
            _main.Invoke(() => result = work());
            return result;
        }

        // Starts async work on the main thread; the task ends when the work does.
        public static Task InvokeAsync(Func<Task> work)
        {
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            _main.Enqueue(async () =>
            {
                try
                {
                    await work();
                    done.SetResult(null);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        // Waits until the main thread has no queued or running work.
        public static bool WaitIdle(TimeSpan timeout) => _main.WaitIdle(timeout);

        // Waits until the condition, checked on the main thread, holds.
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow >= end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        // The oldest unanswered alert or action sheet, waiting for one to be shown; null on timeout.
        public static HeadlessDialog WaitForDialog(TimeSpan timeout)
        {
            HeadlessDialog dialog = null;
            WaitUntil(() => (dialog = Dialogs.FirstOrDefault()) != null, timeout);
            return dialog;
        }

        // The Android back button: the top popup, else the top modal or main page, gets it; a popup
        // that does not handle it closes. False when nothing handled it (Android would leave the app).
        public static bool PressBack() => Invoke(() =>
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return true;
            }
            return TopPage()?.SendBackButtonPressed() ?? false;
        });

        // The visible texts of an element and its children (labels, buttons, entries, spans).
        public static IReadOnlyList<string> Texts(Element element)
        {
            var texts = new List<string>();
            CollectTexts(element, texts);
            return texts;
        }

        // The element and its children, all levels, of type T (e.g. the Buttons of a page).
        public static IReadOnlyList<T> Find<T>(Element root) where T : Element
        {
            var found = new List<T>();
            var stack = new Stack<Element>(new[] { root });
            while (stack.Count > 0)
            {
                var element = stack.Pop();
                if (element is T match)
                    found.Add(match);
                foreach (var child in ((IElementController)element).LogicalChildren.Reverse())
                    stack.Push(child);
            }
            return found;
        }

        // Type, title and texts of a page, as the host prints it.
        public static string Describe(Page page) =>
            page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " '" + page.Title + "'") +
            ": " + string.Join(" | ", Texts(page));

        internal static void Report(string text) => Message?.Invoke(text);

        internal static void Answered(HeadlessDialog dialog)
        {
            lock (Lock)
                PendingDialogs.Remove(dialog);
        }

        private static void Show(HeadlessDialog dialog)
        {
            lock (Lock)
                PendingDialogs.Add(dialog);
            DialogShown?.Invoke(null, dialog);
        }

        private static Page TopPage()
        {
            var main = Application.Current?.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        private static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var page = TopPage();
            while (page != null)
            {
                pages.Add(page);
                if (page is MasterDetailPage masterDetail)
                {
                    if (masterDetail.IsPresented && masterDetail.Master != null)
                        pages.Add(masterDetail.Master);
                    page = masterDetail.Detail;
                }
                else
                    page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return pages;
        }

        private static void QueueRefresh()
        {
            if (Interlocked.Exchange(ref _refreshQueued, 1) == 0)
                _main.Enqueue(Refresh);
        }

        // Enables newly shown pages (so their alerts reach the host) and sends Appearing and
        // Disappearing as the phone does when what is shown changes.
        private static void Refresh()
        {
            Interlocked.Exchange(ref _refreshQueued, 0);
            var shown = ShownPages();
            foreach (var page in shown)
            {
                page.IsPlatformEnabled = true;
                if (page is MasterDetailPage masterDetail && masterDetail.Master != null)
                    masterDetail.Master.IsPlatformEnabled = true;
            }
            var old = _shown;
            _shown = shown;
            foreach (var page in old.Except(shown).Reverse())
                page.SendDisappearing();
            foreach (var page in shown.Except(old))
                page.SendAppearing();
            var current = shown.LastOrDefault();
            if (current != null && current != old.LastOrDefault())
                PageShown?.Invoke(null, current);
        }

        private static void CollectTexts(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string text = null;
            switch (element)
            {
                case Label label:
                    text = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                    break;
                case Button button:
                    text = button.Text;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    break;
                case Editor editor:
                    text = editor.Text;
                    break;
            }
            if (!string.IsNullOrWhiteSpace(text))
                texts.Add(text.Trim());
            foreach (var child in ((IElementController)element).LogicalChildren)
                CollectTexts(child, texts);
        }
    }
}

// Stand-in for a Xamarin.Forms platform: there is no phone here, so main-thread work, timers and
// animation ticks all run on the host's one main loop, and nothing is drawn.
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ConsoleHost
{
    internal class PlatformServices : IPlatformServices
    {
        private readonly EventLoopScheduler _loop;
        private readonly Func<Thread> _loopThread;

        public PlatformServices(EventLoopScheduler loop, Func<Thread> loopThread)
        {
            _loop = loop;
            _loopThread = loopThread;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != _loopThread();

        public string RuntimePlatform => "Console";

        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public void BeginInvokeOnMainThread(Action action) => _loop.Schedule(() => PhoneHost.Guard(action));

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            _loop.Schedule(interval, self => { if (PhoneHost.Guard(callback)) self(interval); });

        public Ticker CreateTicker() => new LoopTicker(_loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20,
            NamedSize.Title => 24, NamedSize.Header => 22, _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws, where the phone platforms give the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the address, where a phone platform hands it to the system to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures as zero size here, unlike the Xamarin.Forms platforms, which measure
        /// the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(Size.Zero);

        /// <summary>
        /// Animation frames, every 16 ms while an animation runs.
        /// </summary>
        private class LoopTicker : Ticker
        {
            private readonly EventLoopScheduler _loop;
            private IDisposable _timer;

            public LoopTicker(EventLoopScheduler loop) => _loop = loop;

            protected override void EnableTimer() =>
                _timer = _loop.SchedulePeriodic(TimeSpan.FromMilliseconds(16), () => SendSignals());

            protected override void DisableTimer() => _timer?.Dispose();
        }
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

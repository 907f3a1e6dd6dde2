/*
 * Stand-in for the phone's platform layer (Android): what Xamarin.Forms asks of the platform, with
 * plain sizes and colours. Main-thread calls run in order on the MainLoop; opened addresses are
 * written to the output.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    class AndroidPlatform : IPlatformServices
    {
        readonly MainLoop loop;

        public AndroidPlatform(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => !loop.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whereas Xamarin.Forms on Android reports the device's own light or dark
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new PlainTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Fixed sizes that ignore targetElementType and useOldSizes, whereas Android works named
        /// sizes out from the element type and those settings.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default, whereas Android looks the name up among the system's
        /// colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Android gives null for a response whose status is not a success; this returns the
            // body of any status.
            var response = await new HttpClient().GetAsync(uri, cancellationToken);
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        /// <summary>
        /// Only writes the address; on Android the address is opened in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[Open] {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null), null, interval, interval);
        }

        /// <summary>
        /// Only writes a line; on Android the activity is finished.
        /// </summary>
        public void QuitApplication() => Console.WriteLine("[Phone] quit");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Any view measures 40 high and at most 360 wide, whatever its content, whereas
            // Android measures the native view.
            return new SizeRequest(new Size(Math.Min(widthConstraint, 360), 40));
        }

        // The app's private storage, a folder under the temporary folder.
        class AppStore : IIsolatedStorageFile
        {
            static readonly string root = Path.Combine(Path.GetTempPath(), "phone-app-store");

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(root, path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTime(Path.Combine(root, path)));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(root);
                return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
            }
        }

        /// <summary>
        /// Enabling and disabling do nothing, so the ticker never ticks and Forms animations get no
        /// frames, unlike Android, where the ticker follows the display.
        /// </summary>
        class PlainTicker : Ticker
        {
            protected override void DisableTimer()
            {
            }

            protected override void EnableTimer()
            {
            }
        }
    }

    /// <summary>
    /// The phone's main thread: Run does the given work on the calling thread, then runs what is
    /// posted back (awaited continuations, main-thread calls) in order until no started async
    /// work is left.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        int pending;
        Thread thread;

        public bool IsCurrent => thread == Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        /// <summary>
        /// Runs the callback at once on the calling thread, not on the loop's thread.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref pending);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref pending);
            queue.Add(() => { });
        }

        public void Run(Action work, TimeSpan timeout)
        {
            var previous = Current;
            var previousThread = thread;
            SetSynchronizationContext(this);
            thread = Thread.CurrentThread;
            try
            {
                var deadline = DateTime.UtcNow + timeout;
                OperationStarted();
                try
                {
                    work();
                }
                finally
                {
                    OperationCompleted();
                }
                while (true)
                {
                    while (queue.TryTake(out var next))
                    {
                        next();
                    }
                    if (Volatile.Read(ref pending) == 0)
                    {
                        return;
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !queue.TryTake(out var waited, left))
                    {
                        throw new TimeoutException("The app did not finish its work in time.");
                    }
                    waited();
                }
            }
            finally
            {
                thread = previousThread;
                SetSynchronizationContext(previous);
            }
        }
    }
}

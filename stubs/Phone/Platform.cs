// Stands in for the Android Forms platform (Forms.Init and the activity's main looper): the platform
// services of Xamarin.Forms (main thread, animation ticker, user store, named sizes, URIs), the
// system resources, and the device info.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TaltaTra.Phone
{
    /// <summary>
    /// The phone's main thread: one thread running a queue of work items, with itself as the
    /// SynchronizationContext so that awaits started on it come back to it.
    /// </summary>
    internal sealed class Dispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;
        private readonly Action<Exception> onError;

        /// <summary>
        /// Runs whenever the queue runs empty, as the renderers react after the code that changed the pages.
        /// </summary>
        internal Action Idle { get; set; }

        internal Dispatcher(Action<Exception> onError)
        {
            this.onError = onError;
            thread = new Thread(Loop) { IsBackground = true, Name = "Phone main thread" };
            thread.Start();
        }

        internal bool IsCurrent
        {
            get { return Thread.CurrentThread == thread; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => { d(state); return true; });
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        internal void Enqueue(Action action)
        {
            // A stopped dispatcher (the app was torn down) drops what is still posted to it.
            if (!queue.IsAddingCompleted)
            {
                try
                {
                    queue.Add(action);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        internal T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            if (!done.Task.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The phone's main thread did not run the work within 60 s.");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        internal void Stop()
        {
            queue.CompleteAdding();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Execute(action);
                if (queue.Count == 0 && Idle != null && !queue.IsAddingCompleted)
                {
                    Execute(Idle);
                }
            }
        }

        private void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                onError(e);
            }
        }
    }

    /// <summary>
    /// Xamarin.Forms' platform services as Forms.Init on Android provides them.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly IIsolatedStorageFile store = new UserStore();

        internal PlatformServices(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        internal Dispatcher Dispatcher { get; private set; }

        internal List<Uri> OpenedUris { get; } = new List<Uri>();

        public bool IsInvokeRequired
        {
            get { return !Dispatcher.IsCurrent; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always Light in this stub, while Android reads the theme from the system's night
            // mode setting.
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            Dispatcher.Enqueue(action);
        }

        public Ticker CreateTicker()
        {
            return new MainThreadTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        /// <summary>
        /// Fixed sizes: targetElementType and useOldSizes are ignored here, while the Android
        /// version picks its sizes by both of them.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Header:
                    return 96;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            // Every name gives Color.Default in this stub, while Android looks up its system
            // colours by name.
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Throws in this stub, while Android downloads the stream over HTTP.
            throw new NotSupportedException();
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return store;
        }

        public void OpenUriAction(Uri uri)
        {
            // Only records the URI, while Android opens it by starting a view intent.
            lock (OpenedUris)
            {
                OpenedUris.Add(uri);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Throws in this stub, so Device.StartTimer fails, while Android runs the callback on
            // the main looper at each interval until it returns false.
            throw new NotSupportedException();
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Rough sizes of the Android widgets, enough for the Forms layouts to place them.
            double width = 40, height = 40;
            var label = view as Label;
            if (label != null)
            {
                var text = label.Text ?? string.Empty;
                width = text.Length * 8;
                double lines = 1;
                if (width > widthConstraint && widthConstraint > 0)
                {
                    lines = Math.Ceiling(width / widthConstraint);
                    width = widthConstraint;
                }
                height = text.Length == 0 ? 0 : lines * 20;
            }
            else if (view is Button)
            {
                width = ((((Button)view).Text ?? string.Empty).Length * 8) + 32;
                height = 48;
            }
            else if (view is Entry || view is Picker || view is DatePicker || view is TimePicker || view is SearchBar)
            {
                width = 200;
                height = 48;
            }
            else if (view is Image && ((Image)view).Source == null)
            {
                width = 0;
                height = 0;
            }
            else if (view is ListView || view is WebView)
            {
                width = double.IsInfinity(widthConstraint) ? 360 : widthConstraint;
                height = double.IsInfinity(heightConstraint) ? 640 : heightConstraint;
            }
            else if (view is Slider || view is ProgressBar)
            {
                width = 200;
                height = 32;
            }
            width = Math.Min(width, widthConstraint);
            height = Math.Min(height, heightConstraint);
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>
    /// Animation frames, every 16 ms on the main thread.
    /// </summary>
    internal sealed class MainThreadTicker : Ticker
    {
        private Timer timer;

        protected override void EnableTimer()
        {
            // Frames come from a 16 ms thread-pool timer here, while the Android ticker follows
            // the display's frames.
            timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }
    }

    /// <summary>
    /// The application's private store, in memory; every call completes at once. Only its folders are used.
    /// </summary>
    internal sealed class UserStore : IIsolatedStorageFile
    {
        private readonly ConcurrentDictionary<string, bool> directories = new ConcurrentDictionary<string, bool>();

        public Task CreateDirectoryAsync(string path)
        {
            directories[path] = true;
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(directories.ContainsKey(path));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            // File calls throw in this stub, unlike the Android store, which works on files in the
            // app's isolated storage.
            throw new NotSupportedException();
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            throw new NotSupportedException();
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            throw new NotSupportedException();
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The theme's system resources (none are used by the app).
    /// </summary>
    internal sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Always empty in this stub, while Android fills in its system styles.
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// A 360x640 portrait phone at density 1.
    /// </summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize
        {
            // Fixed in this stub, while Android reads the screen size from the display metrics.
            get { return new Size(360, 640); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(360, 640); }
        }

        public override double ScalingFactor
        {
            get { return 1; }
        }
    }
}

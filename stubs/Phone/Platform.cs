// Stand-in for the phone's platform head (what Xamarin.Forms' Android and iOS parts do on a
// phone): the main thread is the Phone's own loop, and the phone answers the microphone
// permission request. No Xamarin.Forms platform runs on this machine.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using speaktome.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class PhonePlatform : IPlatformServices
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly Thread main = Thread.CurrentThread;

        public PhonePlatform(string runtimePlatform)
        {
            RuntimePlatform = runtimePlatform;
        }

        public string RuntimePlatform { get; }

        public bool IsInvokeRequired => Thread.CurrentThread != main;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => queue.Enqueue(action);

        /// <summary>
        /// Runs the queued main-thread work until none is left.
        /// </summary>
        public void RunQueue()
        {
            while (queue.TryDequeue(out Action action))
                action();
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        // A phone's named font sizes; the controls' default text size is NamedSize.Default.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, _ => 14 };

        // The app asks none of these of the phone.
        public Ticker CreateTicker() => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public string GetHash(string input) => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public string GetMD5Hash(string input) => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public Color GetNamedColor(string name) => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public void OpenUriAction(Uri uri) => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
        public void QuitApplication() => throw new NotSupportedException(MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// Sends the continuations of the pages' awaits back to the main thread.
    /// </summary>
    class MainThreadContext : SynchronizationContext
    {
        readonly PhonePlatform platform;

        public MainThreadContext(PhonePlatform platform)
        {
            this.platform = platform;
        }

        public override void Post(SendOrPostCallback d, object state) => platform.BeginInvokeOnMainThread(() => d(state));
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The phone's microphone permission: the request is answered by the phone's dialog, on
    /// the main thread, as the platform head's permission callback does.
    /// </summary>
    public class Microphone : IMicrophoneService
    {
        TaskCompletionSource<bool> request;

        public bool Allowed { get; set; } = true;

        public Task<bool> GetPermissionAsync()
        {
            request = new TaskCompletionSource<bool>();
            bool answer = Allowed;
            Device.BeginInvokeOnMainThread(() => OnRequestPermissionResult(answer));
            return request.Task;
        }

        public void OnRequestPermissionResult(bool isGranted) => request?.TrySetResult(isGranted);
    }
}

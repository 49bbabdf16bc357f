// Stand-in for the phone: does the host's part (data folder, the API and sign-in stand-ins, the Android application
// object and the launcher activity, the main-thread loop) and what the person holding it does. Tests drive it too.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Plugin.PushNotification;
using Rg.Plugins.Popup.Services;
using SmartServiceApi;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Activity = Android.App.Activity;
using Application = Xamarin.Forms.Application;

namespace Device
{
    public sealed partial class Phone : IDisposable
    {
        public const string Help = "tap <text|name> | type <name|placeholder> = <text> | enter <name> | pick <name> = <item> | back\n" +
            "scroll <list> | network off|on | push <title>|<body>|<DeviceId> | tray <title>|<body>|<DeviceId> | token <value>\n" +
            "qr <text> | api stop|start | locale <culture> | wait | quit";

        static int apiPort;
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        Activity activity;
        int seen, poolFloor = PoolBusy();

        public string DataFolder { get; }
        public ApiServer Api { get; private set; }

        /// <summary>Stands in for Android's runtime, where a culture that code sets on a thread stays that thread's culture
        /// until code sets another. .NET keeps it in CultureInfo's AsyncLocal holders and puts the previous one back when the
        /// ExecutionContext switches (an async method returns, a continuation runs); these holders write the thread's
        /// culture only when code sets it.</summary>
        static Phone()
        {
            foreach (var (holder, current) in new[] { ("s_asyncLocalCurrentCulture", "s_currentThreadCulture"), ("s_asyncLocalCurrentUICulture", "s_currentThreadUICulture") })
            {
                var field = typeof(CultureInfo).GetField(current, BindingFlags.NonPublic | BindingFlags.Static);
                typeof(CultureInfo).GetField(holder, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                    new AsyncLocal<CultureInfo>(args => { if (!args.ThreadContextChanged) field.SetValue(null, args.CurrentValue); }));
            }
        }

        public Phone(string dataFolder = null)
        {
            DataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(Path.GetTempPath(), "fennetor-" + Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(DataFolder);
        }

        public void Start()
        {
            Environment.SetEnvironmentVariable("HOME", DataFolder);
            FenneTor.Resx.AppResource.Culture = null; // a new process: no language chosen yet, no alerts
            PhoneScreen.Clear();
            Directory.CreateDirectory(Path.Combine(DataFolder, "Documents"));
            StartApi();
            Environment.SetEnvironmentVariable("FENNETOR_API_URL", Api.BaseUrl);
            SignIn.SignInService.Register();
            HttpWatch.Start();
            // Xamarin.Essentials reads NetworkAccess from the system and has no setter for it, but
            // this stub lets the phone set it, here at start and later with the network command.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            new Thread(() => Looper.MainLooper.Loop(stop.Token)) { IsBackground = true, Name = "main" }.Start();
            Run(() =>
            {
                CrossPushNotification.Current = new PushNotificationImplementation();
                PopupNavigation.Instance.PopAllAsync(false);
                var droid = typeof(FenneTor.Droid.MainActivity).Assembly.GetTypes();
                // Android creates the application object named in the manifest through JNI and
                // calls its OnCreate before any activity. This stub instead makes the type marked
                // with ApplicationAttribute with a zero handle and calls OnCreate itself. It then
                // starts the MainLauncher activity as on a cold start, with no saved state.
                var application = (Android.App.Application)Activator.CreateInstance(
                    droid.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                activity = (Activity)Activator.CreateInstance(droid.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
                activity.Intent = new Intent(Intent.ActionMain);
                activity.PerformCreate(null);
            });
        }

        void StartApi()
        {
            Api = ApiServer.Start(null, apiPort, Path.Combine(DataFolder, "ApiStore.json"));
            apiPort = new Uri(Api.BaseUrl).Port;
        }

        public void Dispose()
        {
            stop.Cancel();
            Api?.Dispose();
            Api = null;
        }

        /// <summary>Runs an action on the main thread, then waits until the app is idle.</summary>
        public void Run(Action action)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Looper.MainLooper.Post(() =>
            {
                try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); }
            });
            done.Wait(60000);
            WaitIdle();
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
        }

        public T OnMain<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => result = func());
            return result;
        }

        /// <summary>Idle: nothing queued on the main thread, no background work and no HTTP request under way, for a short while.</summary>
        public void WaitIdle(int timeoutMs = 15000)
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                int busy = PoolBusy();
                poolFloor = Math.Min(poolFloor, busy);
                if (!Looper.MainLooper.IsIdle || HttpWatch.InFlight > 0 || (Api?.InFlight ?? 0) > 0 || SignIn.SignInService.InFlight > 0 || busy > poolFloor)
                    quiet.Restart();
                else if (quiet.ElapsedMilliseconds > 150)
                    return;
                Thread.Sleep(5);
            }
        }

        /// <summary>Thread-pool threads at work and work items waiting for one: the app's Task.Run and MSAL's steps above the
        /// fewest seen (a test runner holds some threads all along).</summary>
        static int PoolBusy()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available + (int)ThreadPool.PendingWorkItemCount;
        }

        /// <summary>Waits (on the phone's loop) until the screen holds the text.</summary>
        public bool WaitFor(string text, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (OnMain(Render).Contains(text))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public Page CurrentPage
        {
            get
            {
                var main = Application.Current?.MainPage;
                return main?.Navigation.ModalStack.LastOrDefault() ?? main;
            }
        }

        public string Screen() => OnMain(Render);

        /// <summary>Does one typed line and returns the screen after it.</summary>
        public string Do(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string left = rest, right = null;
            int eq = (rest + " ").IndexOf(" = ", StringComparison.Ordinal);
            if (eq >= 0)
            {
                left = rest.Substring(0, eq).Trim();
                right = rest.Substring(Math.Min(eq + 3, rest.Length));
            }
            switch (verb)
            {
                case "tap": Run(() => Tap(rest)); break;
                case "type": Run(() => Type(left, right ?? "")); break;
                case "enter": Run(() => Enter(rest)); break;
                case "pick": Run(() => Pick(left, right)); break;
                case "back": Run(Back); break;
                case "scroll": Run(() => Scroll(rest)); break;
                case "network":
                    Xamarin.Essentials.Connectivity.NetworkAccess = rest == "off" ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet;
                    break;
                case "push": Run(() => ((PushNotificationImplementation)CrossPushNotification.Current).RaiseNotificationReceived(PushData(rest))); break;
                case "tray":
                    Run(() =>
                    {
                        var intent = new Intent(Intent.ActionMain);
                        foreach (var pair in PushData(rest))
                            intent.PutExtra(pair.Key, pair.Value.ToString());
                        // The tapped notification always reaches the running activity through its
                        // new-intent path. On Android that happens only when the activity's launch
                        // mode or the intent's flags send it there; otherwise a new activity
                        // instance may be created.
                        activity.PerformNewIntent(intent);
                    });
                    break;
                case "token": Run(() => ((PushNotificationImplementation)CrossPushNotification.Current).RaiseTokenRefresh(rest)); break;
                case "qr": Run(() => ShowQr(rest)); break;
                case "api":
                    if (rest == "stop") { Api.Dispose(); Api = null; }
                    else StartApi();
                    break;
                // Only the main thread's culture changes. When the system language changes,
                // Android also sends the activity a configuration change, which recreates it by
                // default; that does not happen in this stub.
                case "locale": Run(() => CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(rest)); break;
                case "wait": WaitIdle(); break;
                default: throw new ArgumentException("unknown command: " + verb + "\n" + Help);
            }
            return Screen();
        }

        static IDictionary<string, object> PushData(string text)
        {
            var parts = text.Split('|').Select(p => p.Trim()).ToArray();
            var data = new Dictionary<string, object> { ["title"] = parts[0], ["body"] = parts.ElementAtOrDefault(1) ?? "" };
            if (parts.Length > 2 && parts[2].Length > 0)
                data["DeviceId"] = parts[2];
            if (parts.Length > 3)
                data["BusinessKey"] = parts[3];
            return data;
        }

        void ShowQr(string text)
        {
            var scanner = Roots().SelectMany(Descendants).OfType<ZXingScannerView>().FirstOrDefault()
                ?? throw new InvalidOperationException("no camera view on the screen");
            var writer = new ZXing.BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions { Width = 240, Height = 240, Margin = 2 }
            };
            var frame = writer.Write(text);
            scanner.OnFrame(frame.Pixels, frame.Width, frame.Height);
        }

        IEnumerable<Element> Roots()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            for (int i = popups.Count - 1; i >= 0; i--)
                yield return popups[i];
            if (CurrentPage != null)
                yield return CurrentPage;
        }

        void Back()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                var top = popups[popups.Count - 1];
                if (!top.SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return;
            }
            var page = CurrentPage;
            // When no page handles back and no modal page is open, nothing happens here. Android's
            // default back action would finish the activity.
            if (!page.SendBackButtonPressed() && Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                Application.Current.MainPage.Navigation.PopModalAsync();
        }

        IEnumerable<string> TakeOutput()
        {
            var log = PhoneScreen.Log;
            lock (log)
            {
                var lines = log.Skip(seen).ToList();
                seen = log.Count;
                return lines;
            }
        }
    }

    /// <summary>Counts the app's HTTP requests under way (System.Net.Http's diagnostic events).</summary>
    static class HttpWatch
    {
        static int inFlight;
        static bool started;
        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Start()
        {
            if (started)
                return;
            started = true;
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                            Interlocked.Increment(ref inFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                            Interlocked.Decrement(ref inFlight);
                    }), name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }));
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}

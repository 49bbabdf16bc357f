// Stand-in for Xamarin.Forms' Android platform (Forms.Init): a headless platform whose main thread is the phone's Looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Unlike Xamarin.Forms, which uses the activity as its context, this ignores both
        /// arguments and installs headless services, fixed device info and an accent colour instead
        /// of Android renderers.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Color.SetAccent(Color.FromHex("#33B5E5"));
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, PropertiesDeserializer>();
        }

        internal static string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always Light, whereas the real platform follows the device's dark-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new DataFolderStorage();

        /// <summary>
        /// Writes a line to PhoneScreen instead of starting a view intent for the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => PhoneScreen.Write("open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => PhoneScreen.Write("quit");

        /// <summary>Nothing is drawn, so nothing has a native size.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>Animation frames every 16 ms on the main thread; the Looper is not idle while one runs.</summary>
    sealed class LooperTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            if (timer != null)
                return;
            Looper.MainLooper.Hold(true);
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (timer != null)
                    SendSignals();
            }), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            if (timer == null)
                return;
            timer.Dispose();
            timer = null;
            Looper.MainLooper.Hold(false);
        }
    }

    sealed class HeadlessDeviceInfo : Internals.DeviceInfo
    {
        /// <summary>
        /// Fixed at 1080 by 1920 pixels with a scaling factor of 3 (1080 / 3 = 360 wide), where
        /// Android reads the display's real metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, so Device.Styles keys resolve to nothing here, unlike Android's provider, which
        /// fills them in.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties as JSON in the data folder; bool, string and whole numbers come back as bool, string and int.</summary>
    sealed class PropertiesDeserializer : IDeserializer
    {
        static string FilePath => Path.Combine(Forms.DataFolder, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                foreach (var property in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
                    properties[property.Name] = Value(property.Value);
            }
            return Task.FromResult<IDictionary<string, object>>(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties));
            return Task.CompletedTask;
        }

        static object Value(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                // A whole number outside int range comes back as a double, so a stored long
                // changes type, which Forms' own store avoids.
                case JsonValueKind.Number: return element.TryGetInt32(out int number) ? number : (object)element.GetDouble();
                default: return element.GetString();
            }
        }
    }

    sealed class DataFolderStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Forms.DataFolder, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }
}

// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Forms.Init and
// Xamarin.Forms.Platform.Android.FormsApplicationActivity) with no renderer: Forms runs headless on
// the main looper with Device.RuntimePlatform "Android", Application.Properties kept in a file of
// the app's data folder, and what a renderer would show printed by the host's console screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Android.OS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new Info();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, Deserializer>();
            // Alerts and action sheets go to the console's pending list instead of Android
            // dialogs.
            Phone.Current.AssinarAlertas();
        }

        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary in this stub, unlike Android, where the platform supplies the
            /// Device.Styles entries.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties, kept as JSON in the data folder.</summary>
        class Deserializer : IDeserializer
        {
            static string Arquivo => Path.Combine(Phone.DataDir, "properties.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> valores = new Dictionary<string, object>();
                if (File.Exists(Arquivo))
                    foreach (var par in JObject.Parse(File.ReadAllText(Arquivo)))
                        valores[par.Key] = ((JValue)par.Value).Value;
                return Task.FromResult(valores);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                var texto = JsonConvert.SerializeObject(properties.ToDictionary(p => p.Key, p => p.Value));
                lock (this)
                {
                    Directory.CreateDirectory(Phone.DataDir);
                    File.WriteAllText(Arquivo, texto);
                }
                return Task.CompletedTask;
            }
        }

        class LooperTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Looper.MainLooper?.Post(() => SendSignals(-1)), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>The app's own storage (the image cache), a folder in the data folder.</summary>
        class Armazenamento : IIsolatedStorageFile
        {
            static string Caminho(string path) => Path.Combine(Phone.DataDir, "files", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Caminho(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Caminho(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Caminho(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Caminho(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
                => Task.FromResult<Stream>(new FileStream(Caminho(path), mode, access, share));
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light here, unlike Android, which follows the system's dark mode setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
                => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: case NamedSize.Subtitle: return 16;
                    case NamedSize.Large: case NamedSize.Title: return 20;
                    case NamedSize.Header: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
                => await new HttpClient().GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new Armazenamento();

            public void OpenUriAction(Uri uri) => Phone.Current.AbrirUri(uri);

            /// <summary>Runs the callback on the main looper every interval while it returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var looper = Looper.MainLooper;
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (!looper.Post(() =>
                    {
                        if (callback())
                            timer.Change(interval, Timeout.InfiniteTimeSpan);
                        else
                            timer.Dispose();
                    }))
                        timer.Dispose();
                }, null, Timeout.Infinite, Timeout.Infinite);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => Phone.Current.Parar();

            /// <summary>
            /// Every native view measures 100 x 40 whatever its content and the constraints, unlike
            /// Android, where the native control measures itself.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
                => new SizeRequest(new Size(100, 40));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Phone.Current.Carregar(application);
            // No renderer is made, and Start is sent at once on loading, unlike Android, where the
            // activity sends it from its own start.
            application.SendStart();
        }
    }
}

// Stand-in for the Android API (Android.App, Android.Content, Android.Content.PM, Android.OS,
// Android.Widget), with only the members that the head calls. No device or Android runtime exists
// here: the main looper is a thread of this process, preferences are files in the app's data
// folder (the setting ANDROID_DATA_DIR), and the clipboard and toasts are shown on the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Host;
using Newtonsoft.Json;

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    /// <summary>The message loop of a thread; the main one runs the UI, as on Android.</summary>
    public sealed class Looper
    {
        readonly BlockingCollection<Action> fila = new BlockingCollection<Action>();

        public static Looper MainLooper { get; internal set; }

        public Thread Thread { get; }

        internal Looper(string nome)
        {
            Thread = new Thread(Loop) { Name = nome, IsBackground = true };
        }

        internal void Start() => Thread.Start();

        internal bool Post(Action acao)
        {
            if (fila.IsAddingCompleted)
                return false;
            try { fila.Add(acao); return true; }
            catch (InvalidOperationException) { return false; }
        }

        internal bool IsStopped => fila.IsAddingCompleted;

        internal void Quit() => fila.CompleteAdding();

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var acao in fila.GetConsumingEnumerable())
            {
                // An exception in a posted action is reported to Phone.Falha and the loop goes on,
                // unlike Android, where an uncaught exception on the main thread ends the app.
                try { acao(); }
                catch (Exception e) { Phone.Current?.Falha(e); }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperContext(Looper looper) { this.looper = looper; }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == looper.Thread) { d(state); return; }
                using (var feito = new ManualResetEventSlim())
                {
                    looper.Post(() => { try { d(state); } finally { feito.Set(); } });
                    feito.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(Action action) => looper.Post(action);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
}

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>One preferences file per name, kept as JSON in the data folder's shared_prefs.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object trava = new object();
        readonly string arquivo;
        readonly Dictionary<string, string> pendentes = new Dictionary<string, string>();

        public SharedPreferences(string arquivo) { this.arquivo = arquivo; }

        Dictionary<string, string> Ler() => File.Exists(arquivo)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(arquivo))
            : new Dictionary<string, string>();

        public string GetString(string key, string defValue)
        {
            lock (trava)
                return Ler().TryGetValue(key, out var valor) ? valor : defValue;
        }

        public ISharedPreferencesEditor Edit() => new SharedPreferences(arquivo);

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            pendentes[key] = value;
            return this;
        }

        public bool Commit()
        {
            lock (trava)
            {
                var valores = Ler();
                foreach (var par in pendentes)
                    valores[par.Key] = par.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
                File.WriteAllText(arquivo, JsonConvert.SerializeObject(valores));
            }
            // Always true here, and a failed write throws instead, unlike Android, where Commit
            // returns false when the write fails.
            return true;
        }
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Type Component { get; }
    }

    public class ClipData
    {
        ClipData(string label, string text) { Label = label; Text = text; }

        public string Label { get; }
        public string Text { get; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    /// <summary>The system clipboard; each copy is shown on the console.</summary>
    public class ClipboardManager
    {
        ClipData primaryClip;

        public ClipData PrimaryClip
        {
            get => primaryClip;
            set
            {
                primaryClip = value;
                Phone.Current?.Mostrar("Área de transferência: " + value?.Text);
            }
        }
    }

    public class Context
    {
        public const string ClipboardService = "clipboard";

        static readonly ClipboardManager clipboard = new ClipboardManager();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
            => new SharedPreferences(Path.Combine(Phone.DataDir, "shared_prefs", name + ".json"));

        /// <summary>
        /// Only "clipboard" gives a service in this stub, always the same ClipboardManager, and any
        /// other name gives null, unlike Android, which has many system services.
        /// </summary>
        public object GetSystemService(string name) => name == ClipboardService ? clipboard : null;

        /// <summary>Creates the service and calls OnStartCommand on the main thread, as Android does.</summary>
        public void StartService(Intent service)
        {
            Android.OS.Looper.MainLooper.Post(() => Phone.Current.IniciarServico(service));
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>A 1080 x 1920 pixel screen at density 3, 360 x 640 dp.</summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get; } = 1080;
        public int HeightPixels { get; } = 1920;
        public float Density { get; } = 3f;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public static class Application
    {
        /// <summary>
        /// Phone.Launch sets this to the launcher activity itself, unlike Android, where it is the
        /// application's own context.
        /// </summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        internal void Create(Android.OS.Bundle bundle) => OnCreate(bundle);
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public abstract Android.OS.IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
            => StartCommandResult.Sticky;
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast is shown as one line on the console.</summary>
    public class Toast
    {
        readonly string texto;

        Toast(string texto) { this.texto = texto; }

        /// <summary>
        /// Context and duration are ignored here, unlike Android, where duration chooses a short or
        /// long toast.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Phone.Current?.Mostrar("Toast: " + texto);
    }
}

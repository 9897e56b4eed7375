using System;
using System.IO;
using Android.Host;
using Xunit;

namespace App1.Tests
{
    /// <summary>Tests that start the app share Forms' static state, so they run one at a time.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    public static class Aparelho
    {
        /// <summary>Starts the program as the host does, from a fresh data folder.</summary>
        public static Phone Iniciar(Action<string> antes = null)
        {
            var pasta = Path.Combine(Path.GetTempPath(), "app1-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", pasta);
            antes?.Invoke(pasta);
            return Phone.Launch(typeof(App1.Droid.MainActivity).Assembly);
        }
    }
}

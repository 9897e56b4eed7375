// Stand-in for Xam.Plugin.Connectivity, which no registry here serves: the phone's network state.
// It is connected unless a test switches it off, or the setting ESCOLA_OFFLINE=1 does for a person
// trying the app offline.
using System;

namespace Plugin.Connectivity
{
    public class Connectivity
    {
        public bool IsConnected { get; set; } = Environment.GetEnvironmentVariable("ESCOLA_OFFLINE") != "1";
    }

    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }
}

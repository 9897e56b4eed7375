// Stand-in for Android's launch of the app: loads the head (the assembly named by the first
// argument, App1.Droid by default), starts its MainLauncher activity on the main looper, and
// makes the console the phone's screen until `quit`.
using System.Reflection;
using Android.Host;

namespace AndroidHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            System.Console.OutputEncoding = System.Text.Encoding.UTF8;
            var head = Assembly.Load(args.Length > 0 ? args[0] : "App1.Droid");
            Phone.Launch(head, console: true).Executar();
        }
    }
}

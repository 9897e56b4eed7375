/*
 * Chooses the app's first page at startup and stores it in a NavigationPage that becomes MainPage.
 * A saved session is resumed only when the device is online and the "Token" entry in Application
 * properties is present and non-empty; it then opens Inicial for the saved "Escola" and sets
 * "GravarDados" to 1. Every other case sets "GravarDados" to 0 and opens Login with "0". The
 * lifecycle overrides are empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using App1;
using Plugin.Connectivity;
using Plugin.Geolocator;


using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace App1
{
    public class App : Application
    {
        /// <summary>
        /// Static navigation root shared with other pages; each App construction replaces it with a
        /// new NavigationPage.
        /// </summary>
        public static NavigationPage NP { get; set; }
   
        public App()
        {
            if (CrossConnectivity.Current.IsConnected)
            {             
                // The entry is checked before it is read because the Properties indexer throws
                // KeyNotFoundException on a missing key.
                if (Application.Current.Properties.ContainsKey("Token"))
                {              
          
                    // An empty token is treated the same as a missing one and leads to Login.
                    if (Application.Current.Properties["Token"].ToString() != "")
                    {
                        Application.Current.Properties["GravarDados"] = 1;
                        NP = new NavigationPage();                    
                        // A non-empty token also requires an "Escola" entry, since indexing it
                        // throws when the key is absent.
                        NP.PushAsync(new Inicial(Application.Current.Properties["Escola"].ToString()));
                        MainPage = NP;                    
                    }
                    else
                    {
                        Application.Current.Properties["GravarDados"] = 0;
                        NP = new NavigationPage();                      
                        NP.PushAsync(new Login("0"));
                        MainPage = NP;
                    }
                }
                else
                {
                    Application.Current.Properties["GravarDados"] = 0;
                    NP = new NavigationPage();
                    NP.PushAsync(new Login("0"));
                    MainPage = NP;
                }
            }
            else
            {
                Application.Current.Properties["GravarDados"] = 0;
                NP = new NavigationPage();
                NP.PushAsync(new Login("0"));
                MainPage = NP;
            }
          
        }
    
        protected override void OnStart()
        {
            // Handle when your app starts
              
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}

/*
 * Reports the device's position to a remote service and drives the shared geolocator. localizacao
 * starts listening and, once the first position request finishes, subscribes
 * locator_PositionChanged. Each position change stores the coordinates in
 * Application.Current.Properties, reads Token, Escola and CodigoGps from there, and calls
 * ativarGps, which sends a GET request marked HAB. desativarGps sends the same request marked DES.
 * Both request methods discard any exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace App1
{
    /// <summary>
    /// Classe responsável por executar o GPS, métodos para ativar e desativar.
    /// </summary>
    public class Gps
    {
        public async void ativarGps(string Latitude, string Longitude, string token, string escola, string codigo)
        {
            try
            {

            


                bool ouvindo;
                ouvindo = Plugin.Geolocator.CrossGeolocator.Current.IsListening;




                // The values are concatenated as given, so the coordinates must already use a dot
                // as the decimal separator.
                string linkGps = string.Format("https://api.schoolportal.example/SchoolApi/Portaria/LocalizacaoGravar/json?token=" + token
                                     + "&escola=" + escola + "&latitude="
                                     + Latitude + "&longitude=" + Longitude + "&situacao=HAB" +
                                     "&listaAlunos=" + codigo ?? "");

                var httpClientGps = new HttpClient();
                var responseGps = new HttpResponseMessage();
                httpClientGps.DefaultRequestHeaders.Add("User-Agent", "Other");
                var conteudoStringGps = await (await httpClientGps.GetAsync(linkGps)).Content.ReadAsStringAsync();

                // Wrapping the body in brackets lets a single JSON object parse as a one-element
                // array.
                var jObjectGps = JArray.Parse("[" + conteudoStringGps + "]");

                foreach (JToken items in jObjectGps)
                {
                    // The message is only read into a local and not used further.
                    string mensagem1 = items.Value<string>("menssagem");

                }
            
            }
            catch
            {
            }
        }

        /// <summary>
        /// Método para desativar o gps.
        /// </summary>
        public async void desativarGps(string Latitude, string Longitude, string token, string escola, string codigo)
        {
            try
            {

            
                // Listening stops only when CodigoGps is an empty string. If the key is missing,
                // the indexer throws, the catch swallows it and no request is sent.
                if (Application.Current.Properties["CodigoGps"].ToString() == "")
                {
                    Plugin.Geolocator.CrossGeolocator.Current.StopListeningAsync();
                }

                string linkGps = string.Format("https://api.schoolportal.example/SchoolApi/Portaria/LocalizacaoGravar/json?token=" + token
                                     + "&escola=" + escola + "&latitude="
                                     + Latitude + "&longitude=" + Longitude + "&situacao=DES" +
                                     "&listaAlunos=" + codigo ?? "");

                var httpClientGps = new HttpClient();
                var responseGps = new HttpResponseMessage();
                httpClientGps.DefaultRequestHeaders.Add("User-Agent", "Other");
                var conteudoStringGps = await (await httpClientGps.GetAsync(linkGps)).Content.ReadAsStringAsync();
            
            }
            catch
            {
            }
        }


        /// <summary>
        /// Método que verifica a localização do aparelho e ao final atualiza a posição do GPS.
        /// </summary>
        public void localizacao()
        {
            
                var locator = Plugin.Geolocator.CrossGeolocator.Current;
                // The Geolocator plugin reads this accuracy in meters.
                locator.DesiredAccuracy = 50;
                // The minimum time between updates is 20000 ms, and the minimum distance is 0, so
                // updates depend on time alone.
                locator.StartListeningAsync(TimeSpan.FromMilliseconds(20000), 0);
                // The continuation runs whether the position request succeeds or fails. It runs on
                // the caller's synchronization context. Each call to localizacao adds another
                // handler, so one position change then sends one request per call.
                locator.GetPositionAsync(TimeSpan.FromMilliseconds(20000)).ContinueWith(t =>
                {
                    locator.PositionChanged += locator_PositionChanged;
                    return;
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }


        public async void locator_PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {

                // ToString uses the current culture, so a value such as -23,55 becomes -23.55.
                string latitude = e.Position.Latitude.ToString().Replace(",", ".");
                string longitude = e.Position.Longitude.ToString().Replace(",", ".");

                Application.Current.Properties["Latitude"] = latitude;
                Application.Current.Properties["Longitude"] = longitude;

               // Unlike the request methods, this handler has no try block, so a missing key
               // throws here.
               string token = Application.Current.Properties["Token"].ToString();
               string escola = Application.Current.Properties["Escola"].ToString();

                Gps gps = new Gps();
                gps.ativarGps(latitude,longitude,token,escola, Application.Current.Properties["CodigoGps"].ToString());

                Label label = new Label();

        }
    }
}

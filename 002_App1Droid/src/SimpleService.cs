using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Newtonsoft.Json.Linq;

namespace App1.Droid
{
    /// <summary>
    /// Checks the stored student's notifications in the background, the first time as soon as it
    /// starts and then every minute while a Token is stored, and tells the count when it rises.
    /// Each value is read from its own preferences file of the same name, as MainActivity writes them.
    /// </summary>
    [Service]
    public class SimpleService : Service
    {
        Timer timer;
        int ultimaQtde;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (timer == null)
                timer = new Timer(async _ => await verificar(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            else
                Task.Run(verificar);
            return StartCommandResult.Sticky;
        }

        string ler(string chave)
        {
            return GetSharedPreferences(chave, FileCreationMode.Private).GetString(chave, "");
        }

        async Task verificar()
        {
            try
            {
                var token = ler("Token");
                if (token == "")
                    return;
                var nomeAluno = ler("NomeAluno");
                var uri = "https://api.portalescolar.example/PortalEscolarAPI/Mensagens/listarNotificacoes/json?token=" + token + "&escola=" + ler("Escola") + "&codigo=" + ler("Codigo");
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("User-Agent", "Other");
                var response = await httpClient.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                var qtde = 0;
                foreach (var item in json["lista"])
                {
                    qtde = qtde + item.Value<int>("qtde");
                }
                if (qtde > ultimaQtde)
                {
                    new Handler(Looper.MainLooper).Post(() => Toast.MakeText(this, nomeAluno + ": " + qtde + " notificações", ToastLength.Long).Show());
                }
                ultimaQtde = qtde;
            }
            catch
            {
            }
        }
    }
}

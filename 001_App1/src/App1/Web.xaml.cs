/*
 * Shows one URL in a WebView that fills the page, after passing the address through
 * removerAcentos.remover. On platforms other than iOS, links starting with "http" are opened
 * outside the page instead of inside the view.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    public partial class Web : ContentPage
    {
        public Web(string url)
        {
            InitializeComponent();
            url = removerAcentos.remover(url);
            if (Device.OS == TargetPlatform.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetHasNavigationBar(this, false);
            }

            try
            {


                WebView webView = new WebView
                {
                    Source = new UrlWebViewSource
                    {
                        Url = url
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                webViewPage.Children.Add(webView);
                if (Device.OS != TargetPlatform.iOS)
                {
                    webView.Navigating += (s, e) =>
                    {
                        if (e.Url.StartsWith("http") || e.Url.StartsWith("https://"))
                        {

                            try
                            {
                                Device.OpenUri(new Uri(e.Url));
                            }
                            catch (Exception)
                            {
                            }
                            e.Cancel = true;
                        }
                    };



                }

            }

            catch
            {
                // Errors while building the view show this alert and pop back to the root page.
                DisplayAlert("Erro", "Verifique sua Conexão com a internet", "OK");
                Navigation.PopToRootAsync();

            }

        }

    }
}

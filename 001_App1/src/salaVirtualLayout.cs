/*
 * Rebuilds the whole cell view each time its bound item changes, reading the item's Prazo, Title
 * and Description members at runtime. Prazo is parsed by fixed position, day at 0, month at 3 and
 * year at 4 digits from 6, to fill a right-hand badge showing the day and a three-letter month.
 * The badge turns gray once the date is past and is hidden when Prazo is empty. Title and
 * Description fill a left column, and platform checks then adjust fonts, padding or row height.
 * Any exception ends the rebuild silently without assigning View.
 */
using Xamarin.Forms;
using System;

public class salaVirtualLayout : ViewCell
{
    protected override void OnBindingContextChanged()
    {
        try
        {
            base.OnBindingContextChanged();
            // The dynamic binding resolves members at runtime, so a null context or an item
            // lacking Prazo, Title or Description throws here or later and lands in the empty
            // catch.
            dynamic item = BindingContext;
            string dateEntrevista = item.Prazo;

            bool visivel = true;
            var dia = "";
            var mes = "";
            var diasAteProva = 0;
            if (dateEntrevista != "")
            {
                // The separator characters are never checked, and a Prazo shorter than ten
                // characters makes Substring throw. An impossible day or month makes the DateTime
                // constructor throw.
                int DiaProva = Convert.ToInt32(dateEntrevista.Substring(0, 2));
                int MesProva = Convert.ToInt32(dateEntrevista.Substring(3, 2));
                int AnoProva = Convert.ToInt32(dateEntrevista.Substring(6, 4));
                DateTime DataProva = new DateTime(AnoProva, MesProva, DiaProva);
                DateTime DataAtual = DateTime.Now;
                // DataAtual includes the time of day while DataProva is midnight, and Days
                // truncates toward zero. On the deadline day itself, -10 hours gives 0, not -1.
                // Only the next day, at for example -34 hours, gives -1.
                TimeSpan DiasRestantes = DataProva - DataAtual;
                diasAteProva = DiasRestantes.Days;
            }


            // The empty check is repeated so that dia and mes are only sliced from a non-empty
            // Prazo. Otherwise they stay empty and the badge is hidden.
            if (dateEntrevista != "")
            {

                visivel = true;
                dia = item.Prazo.Substring(0, 2);
                mes = item.Prazo.Substring(3, 2);
            }
            else
            {
                visivel = false;
            }

            // This maps the two-digit month to its abbreviation. The default "JAN" also catches
            // the empty mes from an empty Prazo, which is harmless because the frame holding it is
            // then invisible.
            switch (mes)
            {
                case "01":
                    mes = "JAN";
                    break;
                case "02":
                    mes = "FEV";
                    break;
                case "03":
                    mes = "MAR";
                    break;
                case "04":
                    mes = "ABR";
                    break;
                case "05":
                    mes = "MAI";
                    break;
                case "06":
                    mes = "JUN";
                    break;
                case "07":
                    mes = "JUL";
                    break;
                case "08":
                    mes = "AGO";
                    break;
                case "09":
                    mes = "SET";
                    break;
                case "10":
                    mes = "OUT";
                    break;
                case "11":
                    mes = "NOV";
                    break;
                case "12":
                    mes = "DEZ";
                    break;
                default:
                    mes = "JAN";
                    break;
            }

            StackLayout StackData;

            // Only the caption label carries IsVisible itself. The day and month labels are hidden
            // through the enclosing frame's IsVisible.
            StackData = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 60,
                Children  =
                {
                    new Label{
                        Text = "Prazo",
                        FontFamily = "HelveticaNeue-Medium",
                        FontSize = 12,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.White,
                        IsVisible = visivel
                    },
                    new Label{
                        Text = dia,
                        FontFamily = "HelveticaNeue-Medium",
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.Center,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White
                    },
                    new Label{
                        Text = mes,
                        FontFamily = "HelveticaNeue-Medium",
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.Center,
                        TextColor = Color.White
                    }


                }


            };



            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(0, 0, 0, 0),
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children =
                    {
                        StackData
                    }
                },
                OutlineColor = Color.FromHex("#AD2D06"),
                Padding = new Thickness(0, 0, 0, 0),
                IsVisible = visivel,
                BackgroundColor = Color.FromHex("#AD2D06")
            };
            // This overrides the colours set in the initializer just above. The badge goes gray
            // only when at least one full day has passed. An empty Prazo leaves diasAteProva at 0,
            // so the red colour is chosen for a frame that is invisible anyway.
            if (diasAteProva < 0)
            {
                frame.BackgroundColor = Color.Gray;
                frame.OutlineColor = Color.Gray;
            }
            else
            {
                frame.BackgroundColor = Color.FromHex("#AD2D06");
                frame.OutlineColor = Color.FromHex("#AD2D06");
            }


            var label = new Label
            {
                Text = item.Title,
                FontFamily = "HelveticaNeue-Medium",
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray
            };
            var label2 = new Label
            {
                Text = item.Description,
                FontFamily = "HelveticaNeue-Medium",
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Gray
            };

            StackLayout stackLayoutWrapper = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
            {
                label,
                label2
            }
            };

            // The text column comes first and the badge second, so the badge sits at the row's
            // end. It takes a fixed 60 width while the text column expands.
            StackLayout stackMainLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
            {
                stackLayoutWrapper,
                frame

            }
            };

            // On Windows Phone, the fixed sizes 10 and 15 give way to the platform's named Small
            // and Medium sizes, and the vertical padding doubles to 10.
            if (Device.OS == TargetPlatform.WinPhone)
            {
                label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                label2.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                stackMainLayout.Padding = new Thickness(5, 10, 5, 10);
            }

            if (Device.OS == TargetPlatform.iOS)
            {
                // The thresholds are tested from largest to smallest, so the first match wins. A
                // 70-character description fails >80 and >75, then matches >60 and gets height
                // 100. A null Description throws here.
                if (item.Description.Length > 80)
                {
                    this.Height = 150;
                }
                else if (item.Description.Length > 75)
                {
                    this.Height = 140;
                }
                else if (item.Description.Length > 60)
                {
                    this.Height = 100;
                }
                else if (item.Description.Length > 30)
                {
                    this.Height = 90;
                }
                else
                {
                    this.Height = 70;
                }
            }

            // View is assigned last, so the cell only switches to the new layout when every
            // earlier step succeeded.
            View = stackMainLayout;
        }
        catch
        {

        }
    }
}

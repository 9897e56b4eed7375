/*
 * Builds two list-cell templates whose content is read at runtime from a dynamic binding context
 * each time that context changes. LayoutDinamico shows an image beside a title. LayoutDinamicoGPS
 * shows an image, a name and a switch. Its Toggled handler keeps a comma-separated list of active
 * codes, each followed by a comma, in App.Current.Properties under "CodigoGps", along with one
 * "GPS"+code entry per active code. That key, and the "Latitude", "Longitude", "Token" and
 * "Escola" keys used on switch-off, must already exist before any switch is toggled.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using App1;

namespace Layout
{
    public class LayoutDinamico: ViewCell
    {
        protected override void OnBindingContextChanged ()
        {

            // A context without Title or Image makes the runtime binder throw. The empty catch
            // swallows that error, so View keeps whatever it held before.
            try {
				base.OnBindingContextChanged ();
				dynamic o = BindingContext;

				var lblIndividual = new Label {
					FontFamily = "HelveticaNeue-Medium",
					FontSize = 15,
					VerticalOptions = LayoutOptions.Center,
					Text = o.Title,
					TextColor = Color.Gray,
				};

				var img = new Image () {
					Source = o.Image,
					HorizontalOptions = LayoutOptions.Start,
					HeightRequest = 15,
				};

				var stackMessage = new StackLayout {
					Spacing = 0,
					Padding = new Thickness (5, 5, 5, 5),
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						lblIndividual,
					}
				};
				var stackColumn = new StackLayout {
					Spacing = 0,
					Padding = new Thickness (5, 5, 5, 5),
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						img,
						stackMessage,
					}
				};
                // These sizes are changed after the views are built and placed in their stacks, so
                // on Windows Phone they replace the values set in the initializers above.
                if (Device.OS == TargetPlatform.WinPhone)
				{
					img.HeightRequest = 30;
					lblIndividual.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof (Label));
					stackColumn.Padding = new Thickness(5, 10, 5, 10);
				}

				// View is assigned only after every step has succeeded, so a failure part-way
				// leaves the cell unchanged.
				View = stackColumn;

			} catch { }

        }
    }

    public class LayoutDinamicoGPS : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // There is no try block here, so a context missing Name, Image, Ativo or Codigo throws
            // out of this method.
            dynamic o = BindingContext;

            var lblIndividual1 = new Label
            {
                FontFamily = "HelveticaNeue-Medium",
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                Text = o.Name,
                TextColor = Color.Yellow,
            };

            // This label stays hidden, so it takes no room in the vertical stack.
            var lblIndividual2 = new Label
            {
                FontFamily = "HelveticaNeue-Medium",
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                Text = "Ultima saida 22/10/2015 as 13:50h",
                TextColor = Color.Aqua,
                IsVisible = false,
                VerticalTextAlignment = TextAlignment.Center,
            };

            var stackMessage = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    lblIndividual1,
                    lblIndividual2,
                }
            };
            var img = new Image()
            {
                Source = o.Image,
                HeightRequest = 90,
            };

            var stackColumn1 = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = {
						img,
						stackMessage,
					}
            };
            var switcher = new Switch();
            switcher.IsToggled = o.Ativo;
            // ClassId carries the item's code into switcher_Toggled, which uses it both as the
            // list entry and as the per-code key suffix.
            switcher.ClassId = o.Codigo;
            switcher.WidthRequest = 100;
            switcher.VerticalOptions = LayoutOptions.Center;
            // The handler is attached after IsToggled has been set from Ativo, so that initial
            // value does not fire switcher_Toggled.
            switcher.Toggled += switcher_Toggled; 
            
            var stackColumn2 = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    stackColumn1,
						switcher,
					}
            };

            View = stackColumn2;

        }

        void switcher_Toggled(object sender, ToggledEventArgs e)
        {
            var ative = e.Value;
            var swt = sender as Switch;

            if (ative == true)
            { 
                // An empty list means no code is active yet. Only this first activation starts
                // localizacao. For example, "" becomes "5," and "GPS5" is set to "5".
                if (App.Current.Properties["CodigoGps"].ToString() == "")
                {
                    //é o primeiro da lisga
                    App.Current.Properties["CodigoGps"] = App.Current.Properties["CodigoGps"] + swt.ClassId + ",";
                    App.Current.Properties["GPS"+swt.ClassId] = swt.ClassId;
                    var gps = new Gps();
                    gps.localizacao();
                    return;
                }
                // Later activations only append to the list, for example "5," becomes "5,7,", and
                // do not start another Gps.
                App.Current.Properties["CodigoGps"] = App.Current.Properties["CodigoGps"] + swt.ClassId + ",";
                App.Current.Properties["GPS"+swt.ClassId] = swt.ClassId;
                return;
            }
            else
            {
                // pego o código do gps

                App.Current.Properties["CodigoGps"] = string.Join(",", Array.FindAll(App.Current.Properties["CodigoGps"].ToString().Split(','), c => c != swt.ClassId));
                // The code is removed from the list first, so desativarGps gets the remaining
                // codes, e.g. "12,7," minus 12 leaves "7,". Only whole codes are removed, so
                // turning off 12 in "112,12," leaves "112,".
                App.Current.Properties.Remove("GPS" + swt.ClassId);



                //pego a ultima localização
                var Latitude = App.Current.Properties["Latitude"].ToString();
                // Reading these keys throws if they were never stored.
                var Longitude = App.Current.Properties["Longitude"].ToString();
                var Token = App.Current.Properties["Token"].ToString();
                var Escola = App.Current.Properties["Escola"].ToString();

                
                var gps = new Gps();
                // Removing the last code leaves an empty string, because "5," splits to "5" and
                // "", and only "" remains. An empty string is passed here, and the next switch
                // turned on takes the first-activation branch again.
                gps.desativarGps(Latitude, Longitude, Token, Escola, App.Current.Properties["CodigoGps"].ToString());

                return;
            }
        }
    }
}

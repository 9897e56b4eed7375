/*
 * Builds the displayed row for whatever object is bound, reading its Descricao and Not1 to Not7
 * members at runtime. Each binding-context change builds a new view tree: a gray description
 * label, then seven narrow boxes that each show one Not value, with a box hidden when its value is
 * an empty string. The row is wrapped in a padded vertical stack. Fonts and padding change on
 * Windows Phone, and the height grows on iOS for long descriptions. Any exception is swallowed, so
 * View keeps whatever it held before.
 */
using Xamarin.Forms;

public class bolLayout : ViewCell {
	protected override void OnBindingContextChanged() {
		try {
			// The base call runs first so the new BindingContext is in place before it is read.
			base.OnBindingContextChanged();
			// Because item is dynamic, members are found only at runtime; an object without
			// Descricao or any of Not1 to Not7 throws here or below, and the empty catch leaves
			// View unchanged.
			dynamic item = this.BindingContext;
			// A null context returns early and keeps the previous View.
			if (item == null) return;

	       	// The 150 width request and StartAndExpand keep the description on the left and push
	       	// the boxes to the right.
	       	var but1Label = new Label {
		        FontFamily = "HelveticaNeue-Medium",
              FontSize = 12,
              HorizontalOptions = LayoutOptions.StartAndExpand,
		        Text =  item.Descricao,
              WidthRequest = 150,
              TextColor = Color.Gray
            };
		    // Each box holds exactly one label. The Windows Phone block below reaches that label
		    // through Children[0], so it must stay the first child.
		    var but1 = new StackLayout {
		        HorizontalOptions=LayoutOptions.EndAndExpand,
		        WidthRequest = 35,
              Padding = new Thickness(5,5,5,5),
              Children = {
		            new Label {
		                FontFamily = "HelveticaNeue-Medium",
		                FontSize = 11,
		                HorizontalOptions = LayoutOptions.Center,
		                VerticalOptions = LayoutOptions.Center,
                       Text = item.Not1,
                        TextColor = Color.Gray }
		        }
		    };
          // Only an exact empty string hides the box. A null Not1 does not equal "", so its box
          // stays visible with an empty label.
          if (item.Not1 == "")
		       {
		          but1.IsVisible = false;
		       }
	       var but2 = new StackLayout {
		        HorizontalOptions=LayoutOptions.EndAndExpand,
		        WidthRequest = 35,
              Padding = new Thickness(5,5,5,5),
              Children = {
		            new Label {
		                FontFamily = "HelveticaNeue-Medium",
		                FontSize = 11,
		                HorizontalOptions = LayoutOptions.Center,
		                VerticalOptions = LayoutOptions.Center,
                       Text = item.Not2,
                        TextColor = Color.Gray }
		        }
		    };
          if (item.Not2 == "")
		       {
		          but2.IsVisible = false;
		       }
		    var but3 = new StackLayout {
		        HorizontalOptions=LayoutOptions.EndAndExpand,
		        WidthRequest = 35,
              Padding = new Thickness(5,5,5,5),
              Children = {
		            new Label {
		                FontFamily = "HelveticaNeue-Medium",
		                FontSize = 11,
		                HorizontalOptions = LayoutOptions.Center,
		                VerticalOptions = LayoutOptions.Center,
                       Text = item.Not3,
                        TextColor = Color.Gray }
		        }
		    };
          if (item.Not3 == "")
		       {
		          but3.IsVisible = false;
		       }
		    var but4 = new StackLayout {
		        HorizontalOptions=LayoutOptions.EndAndExpand,
		        WidthRequest = 35,
              Padding = new Thickness(5,5,5,5),
              Children = {
		            new Label {
		                FontFamily = "HelveticaNeue-Medium",
		                FontSize = 11,
		                HorizontalOptions = LayoutOptions.Center,
		                VerticalOptions = LayoutOptions.Center,
                       Text = item.Not4,
                        TextColor = Color.Gray }
		        }
		    };
          if (item.Not4 == "")
		       {
		          but4.IsVisible = false;
		       }
		    var but5 = new StackLayout {
		        HorizontalOptions=LayoutOptions.EndAndExpand,
		        WidthRequest = 35,
              Padding = new Thickness(5,5,5,5),
              Children = {
		            new Label {
		                FontFamily = "HelveticaNeue-Medium",
		                FontSize = 11,
		                HorizontalOptions = LayoutOptions.Center,
		                VerticalOptions = LayoutOptions.Center,
                       Text = item.Not5,
                        TextColor = Color.Gray }
		        }
		    };
          if (item.Not5 == "")
		       {
		          but5.IsVisible = false;
		       }
		    var but6 = new StackLayout {
		        HorizontalOptions=LayoutOptions.EndAndExpand,
		        WidthRequest = 35,
              Padding = new Thickness(5,5,5,5),
              Children = {
		            new Label {
		                FontFamily = "HelveticaNeue-Medium",
		                FontSize = 11,
		                HorizontalOptions = LayoutOptions.Center,
		                VerticalOptions = LayoutOptions.Center,
                       Text = item.Not6,
                        TextColor = Color.Gray }
		        }
		    };
          if (item.Not6 == "")
		       {
		          but6.IsVisible = false;
		       }
		    var but7 = new StackLayout {
		        HorizontalOptions=LayoutOptions.EndAndExpand,
		        WidthRequest = 35,
              Padding = new Thickness(5,5,5,5),
              Children = {
		            new Label {
		                FontFamily = "HelveticaNeue-Medium",
		                FontSize = 11,
		                HorizontalOptions = LayoutOptions.Center,
		                VerticalOptions = LayoutOptions.Center,
                       Text = item.Not7,
                        TextColor = Color.Gray }
		        }
		    };
          if (item.Not7 == "")
		       {
		          but7.IsVisible = false;
		       }
          // Children order sets the left-to-right order: description, then boxes 1 through 7. Zero
          // spacing places adjacent boxes with no gap between them.
          var LButStack1 = new StackLayout {
            Children = { but1Label, but1, but2, but3, but4, but5, but6, but7 },
            Orientation = StackOrientation.Horizontal,
            Spacing = 0,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(5,5,5,5)
          };

		    // The outer stack holds only the row. Its 5-unit padding is replaced on Windows Phone.
		    var layout = new StackLayout {
		        Children = { LButStack1 },
		        Orientation = StackOrientation.Vertical,
		        Spacing = 0,
                
                HorizontalOptions = LayoutOptions.FillAndExpand,
		        VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5,5,5,5)
		    };
			// The fixed sizes 12 and 11 set above are overwritten with the platform's Small size,
			// so this block must run after the labels exist.
			if (Device.OS == TargetPlatform.WinPhone) {
              but1Label.FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
		          ((Label)but1.Children[0]).FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
			      ((Label)but2.Children[0]).FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
			      ((Label)but3.Children[0]).FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
			      ((Label)but4.Children[0]).FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
			      ((Label)but5.Children[0]).FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
			      ((Label)but6.Children[0]).FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
			      ((Label)but7.Children[0]).FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label));
				  // Vertical padding doubles from 5 to 10 on this platform only.
				  layout.Padding = new Thickness(5,10,5,10);
			}

			if (Device.OS == TargetPlatform.iOS) {
				// For example, a 40-character description sets Height to 60, while one of 35
				// characters or fewer leaves Height as it was. A null Descricao throws here and is
				// swallowed.
				if (item.Descricao.Length > 35) {
					Height = 60;
				}
			}

			// View is assigned last, so a failure at any earlier step never shows a half-built
			// row.
			View = layout;
    	} catch {
		}
	}
}

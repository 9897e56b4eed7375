/*
 * Builds a list cell's view from its bound item each time the binding context changes: a small
 * gray title above a larger bold description. Windows Phone gets platform font sizes and more
 * vertical padding, and iOS sets the row height.
 */
using Xamarin.Forms;

public class ConteudoLayout : ViewCell
{
	protected override void OnBindingContextChanged()
	{
        base.OnBindingContextChanged();
        // Title and Description are resolved at run time, so an item lacking them throws here.
        dynamic item = this.BindingContext;
        var title = new Label { FontFamily = "HelveticaNeue-Medium", FontSize = 10, VerticalOptions = LayoutOptions.Center, Text = item.Title, TextColor = Color.Gray };
        var description = new Label { FontFamily = "HelveticaNeue-Medium", FontSize = 15, VerticalOptions = LayoutOptions.Center, Text = item.Description, TextColor = Color.Gray, FontAttributes = FontAttributes.Bold };

        var content = new StackLayout { Children = { title, description }, Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 5, Spacing = 0 };
        if (Device.OS == TargetPlatform.WinPhone)
        {
            title.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            description.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            content.Padding = new Thickness(5, 10, 5, 10);

           
        }

        if (Device.OS == TargetPlatform.iOS)
        {
            // A 31-character description gives a 60-unit row, while 30 or fewer gives 50.
            if (item.Description.Length > 30)
            {
                Height = 60;
            }
            else
            {
                Height = 50;
            }
        }
        View = content;
	}
}

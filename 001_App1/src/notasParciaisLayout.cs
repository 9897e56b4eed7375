/*
 * Builds a list cell's view from its bound item each time the binding context changes, with a gray
 * Descricao label at the left and a Notas label at the right of a horizontal row inside a vertical
 * stack. On Windows Phone both labels use the platform medium size and the outer padding grows
 * vertically.
 */
using Xamarin.Forms;


public class notasParciaisLayout : ViewCell
{
    protected override void OnBindingContextChanged()
    {
        // Any exception while building the view, such as a missing member on the dynamic item, is
        // discarded, and View keeps its previous value.
        try
        {
            base.OnBindingContextChanged();
            dynamic item = this.BindingContext;
            // A null binding context builds nothing, so the old View stays.
            if (item != null)
            {
                

                    var descricao = new Label { FontFamily = "HelveticaNeue-Medium", FontSize = 12, HorizontalOptions = LayoutOptions.StartAndExpand, Text = item.Descricao, TextColor = Color.Gray };
                    var notas = new Label { FontFamily = "HelveticaNeue-Medium", FontSize = 12, HorizontalOptions = LayoutOptions.EndAndExpand, Text = item.Notas, TextColor = Color.Gray };
  
                    var content1 = new StackLayout { Children = { descricao, notas }, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(5, 5, 5, 5), Spacing = 0 };
                    var content = new StackLayout { Children = { content1 }, Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(5, 5, 5, 5), Spacing = 0 };
  
                    if (Device.OS == TargetPlatform.WinPhone)
                    {
                        descricao.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                        notas.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
  
                        content.Padding = new Thickness(5, 10, 5, 10);
                    }
                    View = content;
            }
        }
        catch { }
    }
}

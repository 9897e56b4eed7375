/*
 * Builds the cell's visual tree from scratch whenever its binding context changes, reading the
 * bound item's members by name through a dynamic reference. A vertical stack of a bold title and
 * an optional secondary label sits beside an optional 65-unit image. Both go inside a horizontal
 * row that becomes the cell's view. On iOS the cell height is also chosen from the secondary
 * text's length.
 */
using Xamarin.Forms;

namespace App1
{
    public class RespLayout : ViewCell
    {

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Members are resolved at run time, so the item must expose TituloResp, Titulo,
            // ImagemResp, IndTexto and IndImg, or the binding throws.
            dynamic bindingContext = this.BindingContext;
            

            var Resp = new Label
            {
                Text = bindingContext.TituloResp,
                FontFamily = "HelveticaNeue-Medium",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray,
                IsVisible = bindingContext.IndTexto,
            };

            var Titulo = new Label
            {
                Text = bindingContext.Titulo,
                FontFamily = "HelveticaNeue-Medium",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
            };

            var innerTitle = new StackLayout
            {
                Children = { Titulo, Resp },
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var Image = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 65,
                WidthRequest = 65,
                Source = bindingContext.ImagemResp,
            };

            var innerImage = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 65,
                WidthRequest = 65,
                IsVisible = bindingContext.IndImg,
                HorizontalOptions = LayoutOptions.End,
                Children = { Image }
            };

            var stack = new StackLayout
            {
                Padding = new Thickness(5, 12, 5, 12),
                Spacing = 2,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { innerTitle, innerImage }
            };

            Resp.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            Titulo.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            // Overrides the padding set in the initializer, so the row ends up with 10 units at
            // the top and bottom.
            stack.Padding = new Thickness(5, 10, 5, 10);

            // TituloResp must be non-null here; a 25-character text, for example, fails the first
            // test and passes the second, giving height 90.
            if (Device.OS == TargetPlatform.iOS)
            {
                if (bindingContext.TituloResp.Length > 30)
                {
                    this.Height = 150;
                }
                else if (bindingContext.TituloResp.Length > 20)
                {
                    this.Height = 90;
                }
                else
                {
                    this.Height = 80;
                }
            }

            // Assigning the view last means each rebinding replaces the whole tree.
            this.View = stack;
        }

    }
}

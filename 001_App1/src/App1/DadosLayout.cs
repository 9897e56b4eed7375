/*
 * Builds a list cell whose only content is a bold gray label showing the bound item's Descricao;
 * the whole view is rebuilt every time the cell receives a new binding context.
 */
using Xamarin.Forms;

namespace App1
{
    public class DadosLayout : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Resolved at runtime through dynamic, so a bound object without a readable Descricao
            // property throws when the cell is bound.
            dynamic p = this.BindingContext;

            var Desc = new Label { FontFamily = "HelveticaNeue-Medium", VerticalOptions = LayoutOptions.Center
                , Text = p.Descricao , TextColor =Color.Gray, FontAttributes = FontAttributes.Bold
            };

            var layout = new StackLayout
            {
                Spacing = 0
                ,
                Padding = new Thickness(5, 10, 5, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { Desc }
            };

            Desc.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            layout.Padding = new Thickness(5, 10, 5, 10);

            View = layout;
            
        }
    }
}

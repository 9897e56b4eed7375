/*
 * Builds one list row for each bound item. The top line shows the description on the left and
 * three values on the right: Peso, Nota and NotaMax. Below it, the Calculo text appears in
 * parentheses. The whole view tree is rebuilt on every binding-context change and assigned to
 * View, so nothing carries over between bindings. Avaliacoes "0" gives a dark row with white text,
 * "1" a light gray row, and any other value leaves it white.
 */
using Xamarin.Forms;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

public class notasDetalhadasLayout : ViewCell
{
	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		// Late-bound, so a row item missing Calculo, Descricao, Peso, Nota, NotaMax or Avaliacoes
		// throws only at runtime, when this cell is bound. A null context leaves the View as it is.
		dynamic cell = BindingContext;
		if (cell == null)
			return;

		var cellCalculo = new Label
		{
			FontFamily = "HelveticaNeue-Medium",
			FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
			HorizontalOptions = LayoutOptions.StartAndExpand,
			Text = "(" + cell.Calculo + ")",
			TextColor = Color.Gray
		};

		var calculoStack = new StackLayout
		{
			Orientation = StackOrientation.Horizontal,
			HorizontalOptions = LayoutOptions.StartAndExpand, Children = { cellCalculo }
		};

		// On iOS the Calculo label gets a fixed size of 10 and its wrapper gets padding; the later
		// Android branch cannot overlap this one.
		if (Device.OS == TargetPlatform.iOS)
		{
			calculoStack.Padding = new Thickness(5, 2, 5, 2);
			cellCalculo.FontSize = 10;
		}

		var numeroCell = new Label
		{
			FontFamily = "HelveticaNeue-Medium",
			FontSize = 12,
			  HorizontalOptions = LayoutOptions.StartAndExpand,
			Text = cell.Descricao,
			WidthRequest = 150,
			TextColor = Color.Gray,
		};

		var pesoCell = new Label
		{
			FontFamily = "HelveticaNeue-Medium",
			FontSize = 12,
			WidthRequest = 50,
			HorizontalOptions = LayoutOptions.Center,
			Text = cell.Peso,
			TextColor = Color.Gray,
		};

		var frequenciaCell = new Label
		{
			FontFamily = "HelveticaNeue-Medium",
			FontSize = 10,
			WidthRequest = 50,
			HorizontalOptions = LayoutOptions.Center,
			Text = cell.Nota,
			  TextColor = Color.Gray,
		};

		var mediaCell = new Label
		{
			FontFamily = "HelveticaNeue-Medium",
			FontSize = 12,
			WidthRequest = 50,
			HorizontalOptions = LayoutOptions.Center,
			Text = cell.NotaMax,
			TextColor = Color.Gray,
		};

		var notaStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand, Children = { pesoCell, frequenciaCell, mediaCell } };

		var numeroDescricaoStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { numeroCell, notaStack } };

		var stackCalculoESubtitulo = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Children = { calculoStack } };

		// An empty Calculo hides its wrapper, so a row shows no bare "()". Its parent stack still
		// stays in the row.
		if (cell.Calculo == "") {
			calculoStack.IsVisible = false;
		}

		var stack = new StackLayout
		{
			Spacing = 0,
			Padding = new Thickness(10, 10, 10, 10),
			Orientation = StackOrientation.Vertical,
			HorizontalOptions = LayoutOptions.FillAndExpand,
			  VerticalOptions = LayoutOptions.FillAndExpand,
			BackgroundColor = Color.White,
			Children = { numeroDescricaoStack, stackCalculoESubtitulo }
		};

		// These are dynamic string comparisons, so at most one of the two branches can match.
		// cellCalculo keeps gray text even on the dark background.
		if (cell.Avaliacoes == "0") {
			stack.BackgroundColor = Color.FromHex ("#565E71");
			numeroCell.TextColor = Color.White;
			numeroCell.VerticalOptions = LayoutOptions.Center;
			pesoCell.TextColor = Color.White;
			frequenciaCell.TextColor = Color.White;
			mediaCell.TextColor = Color.White;
		}

		if (cell.Avaliacoes == "1") {
			stack.BackgroundColor = Color.FromHex ("#F4F4F4");
		}

		// This runs after all labels are set up, so on Android the Medium named size replaces
		// every font size set earlier, including the fixed 10 and 12.
		if (Xamarin.Forms.Device.OS == TargetPlatform.Android)
		{
			cellCalculo.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			numeroCell.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			pesoCell.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			frequenciaCell.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			mediaCell.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
		}

        // Assigning View last puts the finished tree in place of the one built for the previous
        // binding.
        View = stack;
	}
}

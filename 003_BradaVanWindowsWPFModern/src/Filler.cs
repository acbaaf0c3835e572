using System.Windows;
using System.Windows.Controls;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>An empty element that keeps the place and size of a control taken out of a list.</summary>
public class Filler : FrameworkElement {
	public Filler(Control control) {
		Width = control.ActualWidth;
		Height = control.ActualHeight;
		Margin = control.Margin;
	}
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradaVan.Windows.WPF;

public static class WPFExtensions {
	/// <summary>Puts an element in the place of the one at the index.</summary>
	public static void Replace(this UIElementCollection collection, int index, UIElement element) {
		collection.RemoveAt(index);
		collection.Insert(index, element);
	}

	/// <summary>The same color, opaque.</summary>
	public static System.Drawing.Color ToRGB(this System.Drawing.Color color) => System.Drawing.Color.FromArgb(255, color.R, color.G, color.B);

	public static SolidColorBrush ToBrush(this System.Drawing.Color color) => new(Color.FromArgb(color.A, color.R, color.G, color.B));

	public static System.Drawing.Color ToColor(this Color color) => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>Contains styling properties for generic controls.</summary>
public static class ControlStyle {
	/// <summary>Sets the color property.</summary>
	/// <param name="obj">The object to give the property to.</param>
	/// <param name="value">The value of the property.</param>
	public static void SetColor(DependencyObject obj, Brush value) =>
		obj.SetValue(
			ColorProperty,
			value);

	#region Properties

	/// <summary>Identifies the <c>P:BradaVan.Windows.WPF.Modern.ControlStyle.Color</c> attached property.</summary>
	/// <remarks>Default value is <c>System.Windows.Media.Brushes.Transparent</c>.</remarks>
	/// <returns>The identifier for the <c>P:BradaVan.Windows.WPF.Modern.ControlStyle.Color</c> attached property.</returns>
	/// <example>
	/// Give an element a red color:
	/// <code>ControlStyle.SetColor(button, Colors.Red.ToBrush());</code>
	/// </example>
	public static readonly DependencyProperty ColorProperty =
		DependencyProperty.RegisterAttached(
			"Color",
			typeof(Brush),
			typeof(ControlStyle),
			new FrameworkPropertyMetadata(Brushes.Transparent,
				FrameworkPropertyMetadataOptions.AffectsRender |
				FrameworkPropertyMetadataOptions.Inherits));
	#endregion
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>Interaction logic for ColorBox.xaml.</summary>
public partial class ColorBox : UserControl, System.ComponentModel.IDataErrorInfo {
	/// <summary>The color text dependency property.</summary>
	public static readonly DependencyProperty ColorTextProperty =
		DependencyProperty.Register(nameof(ColorText), typeof(string), typeof(ColorBox));

	/// <summary>
	/// Set when the last typed text failed to parse; drives Error for data validation.
	/// </summary>
	private bool errored;

	private Color color = Color.Black;

	/// <summary>Initializes a new instance of the <see cref="ColorBox"/> class.</summary>
	public ColorBox() {
		InitializeComponent();
	}

	/// <summary>Gets or sets the text of the color box's value box.</summary>
	public string ColorText {
		get => (string)GetValue(ColorTextProperty);
		set => SetValue(ColorTextProperty, value);
	}

	/// <inheritdoc />
	[AllowNull]
	public string this[
		string columnName] =>
		Error;

	/// <inheritdoc />
	[AllowNull]
	public string Error {
		// Every column reports the same message; null means the text is valid.
		get =>
			errored ? BradaVan.I18n.IsLoaded ? BradaVan.I18n.Localize(this, nameof(Error)) : "Invalid color" :
			null;
	}

	/// <summary>
	/// Gets or sets the value of the color box. Returns black
	/// when the value is not set.
	/// </summary>
	/// <remarks>Alpha is ignored when setting.</remarks>
	public Color Color {
		get => color;
		set {
			// The setter may be called from any thread; off the UI thread it re-enters itself
			// through the dispatcher.
			if (Box.CheckAccess()) {
				color = value.ToRGB();
				// For example opaque red gives ARGB "ffff0000"; dropping the first two characters
				// leaves "#ff0000", so alpha never reaches the text.
				Box.Text = "#" + value.ToArgb().ToString("x8").Substring(2);
				Preview.Background = color.ToBrush();
				return;
			}

			Box.Dispatcher.Invoke(() => Color = value);
		}
	}

	/// <summary>Occurs whenevr the value of the color box changes.</summary>
	public event Action<Color>? ColorChanged;

	private void OnInputChanged(object sender, TextChangedEventArgs e) {
		try {
			// Anything ColorConverter rejects (empty text, unknown names) throws and lands in the
			// catch, leaving the last valid color and preview unchanged.
			color = ((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(Box.Text))
				.ToColor().ToRGB();
			Preview.Background = color.ToBrush();
			errored = false;
			ColorChanged?.Invoke(Color);
		}
		catch {
			errored = true;
		}

		// The bound text is updated even when invalid, so validation can show the error next to
		// it.
		ColorText = Box.Text;
	}
}

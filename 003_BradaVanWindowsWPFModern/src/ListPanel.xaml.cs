using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>Interaction logic for ListPanel.</summary>
public partial class ListPanel {
	public static readonly DependencyProperty OrientationProperty =
		DependencyProperty.Register(
			nameof(Orientation),
			typeof(Orientation),
			typeof(ListPanel),
			new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));

	public static readonly DependencyProperty SelectionBackgroundProperty =
		DependencyProperty.Register(
			nameof(SelectionBackground),
			typeof(Brush),
			typeof(ListPanel),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure |
			                                    FrameworkPropertyMetadataOptions.AffectsRender));

	/// <summary>Initializes a new instance of the <see cref="ListPanel"/> class.</summary>
	public ListPanel() {
		this.InitializeComponent();
		// Resource reference, so the selection brush follows theme changes unless set directly.
		this.SetResourceReference(ListPanel.SelectionBackgroundProperty, "AccentColorBrush4");
	}

	/// <summary>Gets or sets the orientation of the panel.</summary>
	/// <value>A value determining the orientation of the panel.</value>
	public Orientation Orientation {
		get => (Orientation)this.GetValue(ListPanel.OrientationProperty);
		set => this.SetValue(ListPanel.OrientationProperty, value);
	}

	/// <summary>Gets or sets the selection background displayed when a control is selected.</summary>
	/// <value>A brush to display.</value>
	public Brush SelectionBackground {
		get => (Brush)this.GetValue(ListPanel.SelectionBackgroundProperty);
		set => this.SetValue(ListPanel.SelectionBackgroundProperty, value);
	}

	/// <summary>Gets the UI elements the panel contains.</summary>
	/// <value>The entries of the panel.</value>
	public UIElementCollection Entries => this.EntriesPanel.Children;

	/// <summary>
	/// Initializes the top container of the panel, which holds the control to move.
	/// </summary>
	internal void InitializeTopContainer() {
		// The top container overlays the list from its start edge and stretches across it, so the
		// drag offset stored in its translate transform is measured from the list's top or left.
		if (this.Orientation == Orientation.Vertical) {
			this.TopContainer.VerticalAlignment = VerticalAlignment.Top;
			this.TopContainer.HorizontalAlignment = HorizontalAlignment.Stretch;
		}
		else if (this.Orientation == Orientation.Horizontal) {
			this.TopContainer.VerticalAlignment = VerticalAlignment.Stretch;
			this.TopContainer.HorizontalAlignment = HorizontalAlignment.Left;
		}
	}
}

/*
 * Lets the user drag an item of a ListPanel to a new position, with animated reordering and
 * auto-scrolling of the enclosing ScrollViewer. On a left press, the grabbed item is taken out of
 * the panel's Entries, a Filler takes its slot, and the item is shown in the panel's TopContainer
 * overlay. Mouse moves then slide the overlay and swap the filler with its neighbours. While the
 * drag lasts, a timer nudges the scroll offset. On release, the item goes back where the filler
 * sits and ControlMoved reports the old and new indices.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BradaVan.Extensions;
using BradaVan.Windows.WPF;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>Grabber control.</summary>
public partial class Grabber {
	/// <summary>
	/// Drag phases: no drag, pressed but not yet moved, and dragging.
	/// </summary>
	private enum State {
		Inactive,

		/// <summary>Wait a frame before moving, so that all positions are up to date when moving.</summary>
		Initializing,
		Moving
	}

	/// <summary>
	/// Auto-scroll runs only when the item is smaller than 75% of the viewport. It starts when the
	/// item comes within 10 pixels of a viewport edge, and it ticks 60 times a second.
	/// </summary>
	private const double AutoScrollSizeLimit = .75;
	private const int AutoScrollZone = 10;
	private const int AutoScrollRefreshRate = 60;
	private const int AutoScrollSpeed = 10;

	public static readonly DependencyProperty IconVisibilityProperty =
		DependencyProperty.Register(
			nameof(IconVisibility),
			typeof(Visibility),
			typeof(Grabber),
			new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.AffectsRender));

	/// <summary>
	/// Shared by every neighbour slide: animates the offset from its current value to 0 over a
	/// quarter second.
	/// </summary>
	private static readonly DoubleAnimation MoveAnim =
		new DoubleAnimation(0, TimeSpan.FromSeconds(.25));

	private static readonly Point Origin = new Point(0, 0);

	private static readonly SolidColorBrush Transparent =
		new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

	/// <summary>
	/// Placeholder that holds the grabbed item's slot in Entries while the item itself sits in
	/// TopContainer.
	/// </summary>
	private Filler filler;

	private int initialIndex;
	private int currentIndex;
	private DispatcherTimer autoScroll;
	/// <summary>
	/// Offset of the press point inside the grabber along the panel's axis. It is subtracted on
	/// each move so the grab point stays under the cursor.
	/// </summary>
	private double mouseDelta;
	private Grabber.State state;

	public Grabber() {
		InitializeComponent();
		Move.PreviewMouseUp += this.OnMouseUp;
		Move.PreviewMouseDown += this.OnMouseDown;
		Move.PreviewMouseMove += this.OnMouseMove;
	}

	public Visibility IconVisibility {
		get => (Visibility)this.GetValue(Grabber.IconVisibilityProperty);
		set => this.SetValue(Grabber.IconVisibilityProperty, value);
	}

	public event Action<Control, int, int>? ControlMoved;

	public Control Control { get; private set; } = null!;

	public ListPanel Panel { get; private set; } = null!;

	public ScrollViewer Scroll { get; private set; } = null!;

	/// <summary>
	/// Walks up from the grabber to the ancestor whose parent's parent's parent is a ListPanel.
	/// That ancestor is taken as the dragged Control, and the nearest ScrollViewer above the panel
	/// becomes Scroll, or null if there is none. Any failed cast or null parent on the way is
	/// reported as one exception.
	/// </summary>
	private void Initialize() {
		try {
			var control = (FrameworkElement)this;
			while (((FrameworkElement)((FrameworkElement)control.Parent).Parent).Parent is not ListPanel)
				control = (FrameworkElement)control.Parent;

			Control = (Control)control;
			Panel = (ListPanel)((FrameworkElement)((FrameworkElement)control.Parent).Parent).Parent;

			control = (FrameworkElement)Panel.Parent;
			while (control is not ScrollViewer and not null)
				control = (FrameworkElement)control.Parent;

			Scroll = (ScrollViewer)control;
		}
		catch (Exception) {
			throw new Exception("A MoveButton can only be used within a ListPanel.");
		}
	}

	private void OnMouseDown(object sender, MouseButtonEventArgs e) {
		if (e.ChangedButton != MouseButton.Left)
			return;
		if (Control == null)
			this.Initialize();
		this.state = State.Initializing;
		this.mouseDelta = 0;
		// Sizes the overlay to the item and shifts its transform by the gap between the item and
		// the overlay, so the item shows in the same place after it moves into the overlay.
		Panel.InitializeTopContainer();
		Panel.TopContainer.Width = Control.ActualWidth;
		Panel.TopContainer.Height = Control.ActualHeight;
		if (Panel.Orientation == Orientation.Vertical) {
			this.mouseDelta = e.GetPosition(this).Y;
			((TranslateTransform)Panel.TopContainer.RenderTransform).Y
				+= Control.TranslatePoint(Origin, Panel).Y - Panel.TopContainer.TranslatePoint(Origin, Panel).Y;
		}
		else if (Panel.Orientation == Orientation.Horizontal) {
			this.mouseDelta = e.GetPosition(this).X;
			((TranslateTransform)Panel.TopContainer.RenderTransform).X
				+= Control.TranslatePoint(Origin, Panel).X - Panel.TopContainer.TranslatePoint(Origin, Panel).X;
		}

		this.currentIndex = this.initialIndex = Panel.Entries.IndexOf(Control);

		// Order matters: the item must leave Entries, replaced by the filler, before it is added
		// to TopContainer, because an element can have only one visual parent.
		Panel.Entries.Replace(
			this.initialIndex,
			this.filler = new Filler(Control));
		Control.Background = Panel.SelectionBackground;
		Panel.TopContainer.Children.Add(Control);

		// This DispatcherTimer constructor starts the timer at once, so HandleScroll runs about
		// every 1/60 s until the mouse is released.
		this.autoScroll = new DispatcherTimer(
			TimeSpan.FromSeconds(1.0 / Grabber.AutoScrollRefreshRate),
			DispatcherPriority.Normal,
			this.HandleScroll,
			this.Dispatcher);
	}

	/// <summary>
	/// A release without a preceding press (state Inactive) is ignored, so autoScroll is only
	/// touched while a drag is active.
	/// </summary>
	private void OnMouseUp(object sender, MouseButtonEventArgs e) {
		if (e.ChangedButton != MouseButton.Left || this.state == State.Inactive)
			return;

		this.state = State.Inactive;
		this.autoScroll.Stop();
		this.autoScroll = null;

		Panel.TopContainer.Children.Clear();

		Panel.TopContainer.Width = 0;
		Panel.TopContainer.Height = 0;
		Control.Background = Grabber.Transparent;
		// Replacing the filler puts the item back at its current slot. ControlMoved fires only if
		// that slot differs from the one where the drag began.
		Panel.Entries.Replace(this.currentIndex, Control);

		if (this.initialIndex != this.currentIndex) {
			this.ControlMoved?.Invoke(Control, this.initialIndex, this.currentIndex);
		}
	}

	private void OnMouseMove(object sender, MouseEventArgs e) {
		// The first move after the press only changes the phase, which leaves a frame for layout
		// positions to settle before any translation happens.
		if (this.state == State.Initializing)
			this.state = State.Moving;
		else if (this.state == State.Moving) {
			TranslateTransform move = (TranslateTransform)Panel.TopContainer.RenderTransform;

			if (Panel.Orientation == Orientation.Vertical) {
				move.Y += Mouse.GetPosition(this).Y - this.mouseDelta;

				// Keeps the borders
				if (move.Y < 0) {
					move.Y = 0;
				}
				else if (move.Y > Panel.ActualHeight - Control.ActualHeight) {
					move.Y = Panel.ActualHeight - Control.ActualHeight;
				}

				// Distance of the overlay item from the filler's slot. Once it reaches the size of
				// the next or previous entry, the filler swaps with that entry. Example: a next
				// neighbour 40 high triggers MoveNext when rel ≥ 40.
				double rel =
					Control.TranslatePoint(Grabber.Origin, Panel).Y -
					this.filler.TranslatePoint(Grabber.Origin, Panel).Y;

				if (this.currentIndex < Panel.Entries.Count - 1 &&
				    rel >= ((FrameworkElement)Panel.Entries[this.currentIndex + 1]).ActualHeight) {
					this.MoveNext();
					return;
				}

				if (this.currentIndex > 0 &&
				    rel <= -((FrameworkElement)Panel.Entries[this.currentIndex - 1]).ActualHeight) {
					this.MovePrevious();
					return;
				}
			}
			else if (Panel.Orientation == Orientation.Horizontal) {
				move.X += Mouse.GetPosition(this).X - this.mouseDelta;

				// Keeps the borders
				if (move.X < 0) {
					move.X = 0;
				}
				else if (move.X > Panel.ActualWidth - Control.ActualWidth) {
					move.X = Panel.ActualWidth - Control.ActualWidth;
				}

				double rel =
					Control.TranslatePoint(Grabber.Origin, Panel).X -
					this.filler.TranslatePoint(Grabber.Origin, Panel).X;

				if (this.currentIndex < Panel.Entries.Count - 1 &&
				    rel >= ((FrameworkElement)Panel.Entries[this.currentIndex + 1]).ActualWidth) {
					this.MoveNext();
					return;
				}

				if (this.currentIndex > 0 &&
				    rel <= -((FrameworkElement)Panel.Entries[this.currentIndex - 1]).ActualWidth) {
					this.MovePrevious();
					return;
				}
			}
		}
	}

	/// <summary>
	/// Scroll speed grows with how far the item has entered the edge zone. Example: relativeY = 4
	/// gives (10 − 4) × 10 / 60 = 1 pixel per tick, about 60 pixels a second.
	/// </summary>
	private void HandleScroll(object sender, EventArgs args) {
		if (Scroll == null)
			return;

		if (Panel.Orientation == Orientation.Vertical) {
			if (Scroll.ComputedVerticalScrollBarVisibility == Visibility.Visible &&
			    Control.ActualHeight < Scroll.ViewportHeight * AutoScrollSizeLimit) {
				double relativeY = Control.TranslatePoint(Grabber.Origin, Scroll).Y;
				if (relativeY < AutoScrollZone) {
					//Scroll a speed proportional to distance to the zone
					Scroll.ScrollToVerticalOffset(Scroll.VerticalOffset - (AutoScrollZone - relativeY) * AutoScrollSpeed /
						AutoScrollRefreshRate);
					// OnMouseMove reads the pointer through Mouse.GetPosition rather than its
					// arguments, so null is acceptable here. Calling it re-places the item after
					// the content scrolled beneath it.
					this.OnMouseMove(null, null); // Update the movement too!
				}
				else if (relativeY + Control.ActualHeight > Scroll.ViewportHeight - AutoScrollZone) {
					Scroll.ScrollToVerticalOffset(Scroll.VerticalOffset
						+ (relativeY + Control.ActualHeight - (Scroll.ViewportHeight - AutoScrollZone)) *
						AutoScrollSpeed / AutoScrollRefreshRate);
					this.OnMouseMove(null, null);
				}
			}
		}
		else if (Panel.Orientation == Orientation.Horizontal) {
			if (Scroll.ComputedHorizontalScrollBarVisibility == Visibility.Visible &&
			    Control.ActualWidth < Scroll.ViewportWidth * AutoScrollSizeLimit) {
				double relativeX = Control.TranslatePoint(Grabber.Origin, Scroll).X;
				if (relativeX < AutoScrollZone) {
					Scroll.ScrollToHorizontalOffset(Scroll.HorizontalOffset - (AutoScrollZone - relativeX) * AutoScrollSpeed /
						AutoScrollRefreshRate);
					this.OnMouseMove(null, null);
				}
				else if (relativeX + Control.ActualWidth > Scroll.ViewportWidth - AutoScrollZone) {
					Scroll.ScrollToHorizontalOffset(Scroll.HorizontalOffset
						+ (relativeX + Control.ActualWidth - (Scroll.ViewportWidth - AutoScrollZone)) *
						AutoScrollSpeed / AutoScrollRefreshRate);
					this.OnMouseMove(null, null);
				}
			}
		}
	}

	/// <summary>
	/// Moves the filler one slot back. The neighbour that was in front of it shifts forward by the
	/// item's size in layout, so its offset starts at minus that size and animates to 0, making it
	/// glide rather than jump.
	/// </summary>
	private void MovePrevious() {
		Panel.Entries.RemoveAt(this.currentIndex);
		this.currentIndex--;
		Panel.Entries.Insert(this.currentIndex, this.filler);

		var target = (FrameworkElement)Panel.Entries[this.currentIndex + 1];
		if (target.RenderTransform is not TranslateTransform)
			target.RenderTransform = new TranslateTransform();
		var translation = (TranslateTransform)target.RenderTransform;

		if (Panel.Orientation == Orientation.Vertical) {
			// Clearing the running animation first lets the new start offset take effect;
			// otherwise the animated value would keep overriding the local one.
			translation.BeginAnimation(
				TranslateTransform.YProperty,
				null);
			translation.Y = -Control.ActualHeight;
			translation.BeginAnimation(
				TranslateTransform.YProperty,
				Grabber.MoveAnim);
		}
		else if (Panel.Orientation == Orientation.Horizontal) {
			translation.BeginAnimation(
				TranslateTransform.XProperty,
				null);
			translation.X = -Control.ActualWidth;
			translation.BeginAnimation(
				TranslateTransform.XProperty,
				Grabber.MoveAnim);
		}
	}

	/// <summary>
	/// Mirror of MovePrevious. Example: filler at 2 and neighbour at 3 become neighbour at 2 and
	/// filler at 3. The neighbour starts at plus the item's size and animates back to 0.
	/// </summary>
	private void MoveNext() {
		Panel.Entries.RemoveAt(this.currentIndex);
		this.currentIndex++;
		Panel.Entries.Insert(this.currentIndex, this.filler);

		var target = (FrameworkElement)Panel.Entries[this.currentIndex - 1];
		if (target.RenderTransform is not TranslateTransform)
			target.RenderTransform = new TranslateTransform();
		var translation = (TranslateTransform)target.RenderTransform;

		if (Panel.Orientation == Orientation.Vertical) {
			translation.BeginAnimation(
				TranslateTransform.YProperty,
				null);
			translation.Y = Control.ActualHeight;
			translation.BeginAnimation(
				TranslateTransform.YProperty,
				Grabber.MoveAnim);
		}
		else if (Panel.Orientation == Orientation.Horizontal) {
			translation.BeginAnimation(
				TranslateTransform.XProperty,
				null);
			translation.X = Control.ActualWidth;
			translation.BeginAnimation(
				TranslateTransform.XProperty,
				Grabber.MoveAnim);
		}
	}
}

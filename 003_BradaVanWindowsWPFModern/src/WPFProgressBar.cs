using System.Windows.Controls;
using System.Windows.Media;
using BradaVan.Threading.Tasks;

namespace BradaVan.Windows.WPF;

/// <summary>
/// The progress API over a WPF progress bar; usable from any thread.
/// </summary>
public class WPFProgressBar {
	private readonly ProgressBar bar;
	private ProgressState state = ProgressState.Normal;

	public WPFProgressBar(ProgressBar bar) {
		this.bar = bar;
	}

	/// <summary>Idle empties the bar, Indeterminate animates it, Pause and Error color it.</summary>
	public ProgressState ProgressState {
		get => state;
		set {
			state = value;
			Apply(() => {
				bar.IsIndeterminate = value == ProgressState.Indeterminate;
				if (value == ProgressState.Idle)
					bar.Value = 0;
				if (value is ProgressState.Pause or ProgressState.Error)
					bar.Foreground = value == ProgressState.Error ? Brushes.Red : Brushes.Goldenrod;
				else
					bar.ClearValue(ProgressBar.ForegroundProperty);
			});
		}
	}

	public int ProgressMaximum {
		get => bar.Dispatcher.Invoke(() => (int)bar.Maximum);
		set => Apply(() => bar.Maximum = value);
	}

	public int Progress {
		get => bar.Dispatcher.Invoke(() => (int)bar.Value);
		set => Apply(() => bar.Value = value);
	}

	public static explicit operator WPFProgressBar(ProgressBar bar) => new(bar);

	private void Apply(Action action) {
		if (bar.CheckAccess())
			action();
		else
			bar.Dispatcher.Invoke(action);
	}
}

namespace BradaVan.Threading.Tasks;

using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Console display
/// </summary>
public class ConsoleDisplay : IProgressMonitor
{
	private int consoleX;
	private int consoleY;
	private bool cursorVisible;

	/// <summary>
	/// Null means not started or already finished. Otherwise it holds the length of the last
	/// readout, which is blanked before the next write.
	/// </summary>
	private int? lastSize;

	/// <summary>
	/// Progress state
	/// </summary>
	public ProgressState ProgressState { get; set; }

	/// <summary>
	/// Current progress
	/// </summary>
	public double Progress { get; set; }

	/// <summary>
	/// Checks if the progress bar is still running
	/// </summary>
	public bool IsActive => lastSize.HasValue;

	/// <summary>
	/// Initializes the progress bar
	/// </summary>
	public void Init()
	{
		consoleX = Console.CursorLeft;
		consoleY = Console.CursorTop;
		// Reading CursorVisible throws PlatformNotSupportedException off Windows, so there it is
		// recorded as true and never restored.
		cursorVisible = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || Console.CursorVisible;

		lastSize = 0;

		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			Console.CursorVisible = false;
	}

	/// <summary>
	/// Updates the progress bar
	/// </summary>
	public void Update()
	{
		if (IsActive)
		{
			// Blanking first stops a shorter readout, such as "9%" after "10%", from leaving stray
			// characters.
			if (lastSize?.CompareTo(0) > 0)
			{
				StringBuilder sb = new();

				for (int i = 0; i < lastSize; i++)
					sb.Append(' ');

				Console.CursorLeft = consoleX;
				Console.CursorTop = consoleY;
				Console.Write(
					value: sb.ToString()
				);
			}

			Console.CursorLeft = consoleX;
			Console.CursorTop = consoleY;

			// The percentage truncates, so 0.999 shows 99%. Progress is not clamped, so 1.5 shows
			// 150%.
			int percent = (int)(Progress * 100);
			string text = percent + "%";

			lastSize = text.Length;

			Console.Write(
				value: text
			);
		}
	}

	/// <summary>
	/// Finishes the progress bar
	/// </summary>
	public void Finish()
	{
		if (IsActive)
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				Console.CursorVisible = cursorVisible;

			lastSize = null;
			Console.WriteLine();
		}
	}
}

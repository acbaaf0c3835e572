using System;
using System.Threading;
using System.Windows;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>Interaction logic for CrashReporter. <b>Must have called I18n.Initialize to be localized.</b></summary>
public partial class CrashReporter {
	/// <summary>Displays the CrashReporter, then shuts down the process upon closing.</summary>
	/// <param name="report">The report of the crash.</param>
	public static void Display(string report) {
		// The dialog runs on its own STA thread, as WPF windows require, so it can show even when
		// the calling thread cannot pump messages.
		Thread thread = new(() => {
			new CrashReporter(report).ShowDialog();
		});
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		// Blocks the caller until the dialog is closed.
		thread.Join();
	}

	private CrashReporter(string report) {
		InitializeComponent();
		Report.Text = report;
		// When localization is loaded the localized text is used instead of these English
		// defaults.
		if (I18n.IsLoaded)
			return;

		Title = "Crash report";
		Message.Content =
			"The program has encountered an unexpected error and cannot continue.\nSorry for any inconvenience caused.";
	}

	private void Close(object sender, EventArgs e) {
		Close();
	}
}

using System.Windows;
using System.Windows.Interop;
using MahApps.Metro.Controls;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>The window of modern WPF programs, over which modern dialogs open.</summary>
public class ModernWindow : MetroWindow {
	/// <summary>Identifies the read-only <see cref="IsCloseButtonEnabledWithDialog" /> property.</summary>
	public static readonly DependencyPropertyKey IsCloseButtonEnabledWithDialogPropertyKey =
		DependencyProperty.RegisterReadOnly(nameof(IsCloseButtonEnabledWithDialog), typeof(bool), typeof(ModernWindow),
			new PropertyMetadata(true));

	/// <summary>Gets whether the close button stays enabled while a dialog is shown.</summary>
	public bool IsCloseButtonEnabledWithDialog => (bool)GetValue(IsCloseButtonEnabledWithDialogPropertyKey.DependencyProperty);

	/// <summary>Gets or sets the number of modern dialogs open over this window.</summary>
	public int DialogCount { get; set; }

	/// <summary>Gets the Windows handle (HWND) of this window.</summary>
	public IntPtr GetHandle() => new WindowInteropHelper(this).Handle;

	/// <summary>Invokes the given method in the window's UI thread.</summary>
	public void Invoke(Action method) => Dispatcher.Invoke(method);

	/// <summary>Invokes the given method in the window's UI thread.</summary>
	public TResult Invoke<TResult>(Func<TResult> method) => Dispatcher.Invoke(method);

	/// <summary>Gives the window the background of a flyout theme.</summary>
	public void SetFlyoutTheme(FlyoutTheme theme) =>
		SetResourceReference(BackgroundProperty, theme == FlyoutTheme.Accent ? "AccentColorBrush" : "WindowBackgroundBrush");

	/// <summary>Gives the focus back to the window once its dialogs are closed.</summary>
	public void RestoreFocus() {
		Activate();
		Focus();
	}
}

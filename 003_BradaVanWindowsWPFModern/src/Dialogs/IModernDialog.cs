using BradaVan.Windows.WPF.Dialogs;
using MahApps.Metro.Controls;

namespace BradaVan.Windows.WPF.Modern.Dialogs;

/// <summary>
/// Interface representing a dialog in modern WPF
/// </summary>
public interface IModernDialog {
    /// <summary>
    /// The <see cref="ModernWindow"/> instance containing this dialog.
    /// </summary>
    public ModernWindow Window { get; }
}

// Stand-in for MahApps.Metro's dialog base classes (MahApps.Metro is not served).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs;

public class MetroDialogSettings
{
    /// <summary>
    /// Whether the owner window may be closed while the dialog is open.
    /// </summary>
    public bool OwnerCanCloseWithDialog { get; set; }
}

public abstract class BaseMetroDialog : ContentControl
{
    public static readonly DependencyProperty SizeToContentProperty =
        DependencyProperty.Register(nameof(SizeToContent), typeof(SizeToContent), typeof(BaseMetroDialog), new PropertyMetadata(SizeToContent.Manual));

    public MetroDialogSettings DialogSettings { get; set; } = new();

    /// <summary>
    /// How the window that shows the dialog sizes itself to it.
    /// </summary>
    public SizeToContent SizeToContent { get => (SizeToContent)GetValue(SizeToContentProperty); set => SetValue(SizeToContentProperty, value); }
}

public class CustomDialog : BaseMetroDialog { }

/*
 * Shows a modal progress dialog whose description, button enablement and button list can be
 * changed from other threads through the Dispatcher. Callers configure properties and add buttons
 * with AddButton, then call Show, which sets up the details, check box and icon, blocks in
 * ShowDialog and returns StopCode. The progress properties forward to the WPFProgressBar cast from
 * the Bar element in the constructor. Each added button's click passes the button's name to the
 * ButtonClicked callback while the button row is disabled, and the callback's answer decides
 * whether that button stays enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using BradaVan.Threading.Tasks;

using BradaVan.Windows.WPF.Dialogs;
using BradaVan.Windows.WPF.Modern.Dialogs.Base;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;

namespace BradaVan.Windows.WPF.Modern.Dialogs;

/// <summary>
/// Work dialog (modern WPF)
/// </summary>
public partial class ModernWorkDialog : ModernWorkDialogBase, IWorkDialog {
    #region IWorkDialog properties

    /// <inheritdoc></inheritdoc>
    public string Caption {
        get => (string)CaptionLabel.Content;
        set => CaptionLabel.Content = value;
    }

    /// <inheritdoc></inheritdoc>
    public string Title {
        get => TitleText.Text;
        set => TitleText.Text = value;
    }

    /// <inheritdoc></inheritdoc>
    public string Text {
        get => MainText.Text;
        set => MainText.Text = value;
    }

    /// <inheritdoc></inheritdoc>
    public string Details {
        get => DetailsText.Text;
        set => DetailsText.Text = value;
    }

    /// <inheritdoc></inheritdoc>
    public bool DetailsExpanded {
        get => DetailsText.Visibility == Visibility.Visible;
        set => DetailsText.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <inheritdoc></inheritdoc>
    public string DetailsExpandedText { get; set; }

    /// <inheritdoc></inheritdoc>
    public string DetailsCollapsedText { get; set; }

    /// <inheritdoc></inheritdoc>
    public string CheckBoxText {
        get => (string)CheckBox.Content;
        set => CheckBox.Content = value;
    }

    /// <inheritdoc></inheritdoc>
    public bool CheckBoxChecked {
        get => CheckBox.IsChecked.Value;
        set => CheckBox.IsChecked = value;
    }

    /// <inheritdoc></inheritdoc>
    public DialogButtons Buttons { get; set; }

    /// <inheritdoc></inheritdoc>
    public DialogIcon Icon { get; set; }

    /// <summary>
    /// Typed view of the Bar element, set once in the constructor; ProgressState, Progress and the
    /// ProgressMaximum setter all go through it.
    /// </summary>
    private readonly WPFProgressBar progressBar;
    /// <inheritdoc></inheritdoc>
    public ProgressState ProgressState {
        get => progressBar.ProgressState;
        set => progressBar.ProgressState = value;
    }
    /// <inheritdoc></inheritdoc>
    public int ProgressMaximum {
        // The getter reads Bar's Maximum directly and truncates the double to int.
        get => (int)Bar.Maximum;
        set => progressBar.ProgressMaximum = value;
    }
    /// <inheritdoc></inheritdoc>
    public int Progress {
        get => progressBar.Progress;
        set => progressBar.Progress = value;
    }

    /// <inheritdoc></inheritdoc>
    public string Description {
        get => Text;
        set {
            // CheckAccess is true only on the window's dispatcher thread; other threads marshal
            // the assignment with a blocking Invoke.
            if(CheckAccess())
                Text = value;
            else
                Dispatcher.Invoke(() => Text = value);
        }
    }

    public bool ButtonsEnabled {
        get => ButtonsPanel.IsEnabled;
        set {
            if (CheckAccess())
                ButtonsPanel.IsEnabled = value;
            else
                Dispatcher.Invoke(() => ButtonsEnabled = value);
        }
    }
    /// <inheritdoc></inheritdoc>
    public Func<string, bool> ButtonClicked { get; set; }

    /// <inheritdoc></inheritdoc>
    public int StopCode { get; set; }

    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public ModernWorkDialog() {
        InitializeComponent();
        // The cast throws InvalidCastException if Bar is not a WPFProgressBar, so construction
        // fails at once instead of on first progress use.
        progressBar = (WPFProgressBar)Bar;
    }

    /// <inheritdoc></inheritdoc>
    public void AddButton(DialogButton button, bool localize) {
        // When called from another thread, the whole method reruns on the UI thread and the caller
        // waits until the button has been added.
        if(!CheckAccess()) {
            Dispatcher.Invoke(() => { AddButton(button, localize); });
            return;
        }

        Button control = new();
        // Elevation buttons show a shield before the name, and AccessText keeps underscore access
        // keys working in that name.
        if(button.UseElevationIcon) {
            StackPanel panel = new();
            panel.Orientation = Orientation.Horizontal;
            PackIconBoxIcons icon = new() {
                Kind = PackIconBoxIconsKind.SolidShield,
                Margin = new Thickness(0, 0, 6, 0)
            };
            panel.Children.Add(icon);
            AccessText name = new();
            // When localize is set, the name is looked up in the Button group; otherwise it is
            // shown as given.
            name.Text = localize ? I18n.Localize("Button", button.Name) : button.Name;
            panel.Children.Add(name);
            control.Content = panel;
        } else
            control.Content = localize ? I18n.Localize("Button", button.Name) : button.Name;
        control.Width = 100;
        control.Height = 30;
        control.Margin = new Thickness(6, 25, 6, 25);
        // The handler captures both the name, which goes to the callback, and the control, so
        // OnButtonClicked can enable or disable just this button.
        control.Click += (s, a) => OnButtonClicked(button.Name, control);

        ButtonsPanel.Children.Add(control);
    }

    /// <inheritdoc></inheritdoc>
    public void InitProgressBar() {
    }

    /// <inheritdoc></inheritdoc>
    public override int Show() {
        // The button panel is not cleared here, so buttons added through AddButton before Show
        // stay in place.
        InitDialog();
        ShowDialog();
        // StopCode is returned as it stands when the window closes; nothing in this class assigns
        // it.
        return StopCode;
    }

    /// <summary>
    /// Initializes the dialog with the current parameters.
    /// </summary>
    private void InitDialog() {
        #region Details logic
        // The details toggle is hidden when Details is null, empty or whitespace.
        ShowDetails.Visibility = string.IsNullOrWhiteSpace(Details) ? Visibility.Collapsed : Visibility.Visible;
        #endregion

        #region CheckBox logic
        CheckBox.Visibility = string.IsNullOrWhiteSpace(CheckBoxText) ? Visibility.Collapsed : Visibility.Visible;
        #endregion

        #region Icon logic
        if (Icon == DialogIcon.Info) {
            PackIconBoxIcons icon = new() {
                Kind = PackIconBoxIconsKind.SolidShield,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        } else if (Icon == DialogIcon.Warning) {
            PackIconMaterial icon = new() {
                Kind = PackIconMaterialKind.WarningCircleOutline,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        } else if (Icon == DialogIcon.Critical) {
            PackIconMaterial icon = new() {
                Kind = PackIconMaterialKind.CloseCircleOutline,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        } else if (Icon == DialogIcon.Error) {
            PackIconMaterial icon = new() {
                Kind = PackIconMaterialKind.CloseOctagonOutline,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        }
        #endregion

        if (DetailsText is not null) {
            // Defaults fill only labels that are still null, and the label shown matches whether
            // the details start expanded.
            DetailsCollapsedText ??= I18n.IsLoaded ? I18n.Localize("Label", "DetailsCollapsed") : "Show details";
            DetailsExpandedText ??= I18n.IsLoaded ? I18n.Localize("Label", "DetailsExpanded") : "Hide details";
            ShowDetailsLabel.Content = DetailsExpanded ? DetailsExpandedText : DetailsCollapsedText;
        }
    }

    /// <summary>
    /// Triggered when the details button is clicked.
    /// </summary>
    private void OnDetailsToggled(object sender, RoutedEventArgs e) {
        // Toggles the details and keeps the chevron direction and label text matching the new
        // state.
        if (DetailsText.Visibility == Visibility.Visible) {
            ShowDetailsIcon.Kind = PackIconMaterialKind.ChevronDown;
            ShowDetailsLabel.Content = DetailsCollapsedText;
            DetailsText.Visibility = Visibility.Collapsed;
        } else {
            ShowDetailsIcon.Kind = PackIconMaterialKind.ChevronUp;
            ShowDetailsLabel.Content = DetailsExpandedText;
            DetailsText.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Triggered when a button is clicked.
    /// </summary>
    private void OnButtonClicked(string name, Button button) {
        // The whole row is disabled while the callback runs. The clicked button then stays enabled
        // only if a callback exists and returns false; for example, a callback that returns true
        // for "Cancel" leaves Cancel disabled after the row is re-enabled.
        ButtonsEnabled = false;
        button.IsEnabled = ButtonClicked != null && !ButtonClicked(name);
        ButtonsEnabled = true;
    }
}

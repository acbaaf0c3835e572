/*
 * Shows a modal message with a caption, title, text, optional collapsible details, an optional
 * check box, a row of standard buttons and an icon, and reports which button closed it. Callers
 * set the properties, then call Show, which builds the button row and icon from Buttons and Icon,
 * resets the stored result and blocks in ShowDialog. Each generated button's click handler writes
 * the matching DialogStandardResult into the shared result field and closes the window, so Show
 * returns that value; closing any other way returns None. On load, warning, error and critical
 * icons also play a system sound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Media;

using BradaVan.Windows.WPF.Dialogs;
using BradaVan.Windows.WPF.Modern.Dialogs.Base;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;

namespace BradaVan.Windows.WPF.Modern.Dialogs;

/// <summary>
/// Message dialog (modern WPF)
/// </summary>
public partial class ModernMessageDialog : ModernStandardDialogBase, IMessageDialog {
    /// <summary>
    /// Written by OnButtonClicked and read by Show once ShowDialog returns; reset at the start of
    /// every Show.
    /// </summary>
    private DialogStandardResult result;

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
    /// Constructor
    /// </summary>
    public ModernMessageDialog() {
        InitializeComponent();
    }

    /// <inheritdoc></inheritdoc>
    public override DialogStandardResult Show() {
        InitDialog();
        // Reset so a second Show, or closing through the title bar, does not return the result of
        // an earlier button press.
        result = DialogStandardResult.None;
        ShowDialog();
        return result;
    }

    protected override void OnDialogLoaded() {
        base.OnDialogLoaded();

        // Info, and any icon not tested here, plays no sound; warning plays Beep, while error and
        // critical play Hand.
        if(Icon == DialogIcon.Warning)
            SystemSounds.Beep.Play();
        else if(Icon == DialogIcon.Error || Icon == DialogIcon.Critical)
            SystemSounds.Hand.Play();
    }

    /// <summary>
    /// Initializes the dialog with the current parameters.
    /// </summary>
    private void InitDialog() {
        #region Buttons logic
        // Cleared first so calling Show again does not stack a second set of buttons next to the
        // old ones.
        ButtonsPanel.Children.Clear();
        #endregion

        #region Details logic
        // The details toggle appears only when Details has non-whitespace text; null, empty or
        // blank text hides it.
        ShowDetails.Visibility = string.IsNullOrWhiteSpace(Details) ? Visibility.Collapsed : Visibility.Visible;
        #endregion

        #region CheckBox logic
        CheckBox.Visibility = string.IsNullOrWhiteSpace(CheckBoxText) ? Visibility.Collapsed : Visibility.Visible;
        #endregion

        #region Buttons Logic
        // Each enum value whose bits are all set in Buttons becomes one button, in the order
        // Enum.GetValues returns them (ascending by value); for example, Buttons = OK | Cancel
        // adds an OK and a Cancel button.
        foreach(DialogButtons button in Enum.GetValues(typeof(DialogButtons))) {
            // Zero would pass the mask test for any Buttons value, because (Buttons & 0) == 0, so
            // it is skipped.
            if(button == 0)
                continue;
            if((Buttons & button) != button)
                continue;

            Button control = new();
            // Falls back to the enum member name when no localization is loaded.
            control.Content = I18n.IsLoaded ? I18n.Localize("Button", button.ToString()) : button.ToString();
            control.Width = 100;
            control.Height = 30;
            control.Margin = new Thickness(6, 25, 6, 25);
            // The foreach variable is fresh on each iteration, so each handler reports its own
            // button.
            control.Click += (s, a) => OnButtonClicked(button);

            ButtonsPanel.Children.Add(control);
        }
        #endregion

        #region Icon logic
        // Icon values other than these four leave IconImage's content as it was.
        if(Icon == DialogIcon.Info) {
            PackIconBoxIcons icon = new() {
                Kind = PackIconBoxIconsKind.SolidShield,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        } else if(Icon == DialogIcon.Warning) {
            PackIconMaterial icon = new() {
                Kind = PackIconMaterialKind.WarningCircleOutline,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        } else if(Icon == DialogIcon.Critical) {
            PackIconMaterial icon = new() {
                Kind = PackIconMaterialKind.CloseCircleOutline,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        } else if(Icon == DialogIcon.Error) {
            PackIconMaterial icon = new() {
                Kind = PackIconMaterialKind.CloseOctagonOutline,
                Width = 36,
                Height = 30
            };
            IconImage.Content = icon;
        }
        #endregion

        if(DetailsText is not null) {
            // The ??= operator keeps labels the caller supplied and fills defaults only when they
            // are null; the label then matches the current expanded state.
            DetailsCollapsedText ??= I18n.IsLoaded ? I18n.Localize("Label", "DetailsCollapsed") : "Show details";
            DetailsExpandedText ??= I18n.IsLoaded ? I18n.Localize("Label", "DetailsExpanded") : "Hide details";
            ShowDetailsLabel.Content = DetailsExpanded ? DetailsExpandedText : DetailsCollapsedText;
        }
    }

    /// <summary>
    /// Triggered when the details button is clicked.
    /// </summary>
    private void OnDetailsToggled(object sender, RoutedEventArgs e) {
        // Flips visibility and keeps the chevron and label in step: chevron down with the
        // collapsed text, chevron up with the expanded text.
        if(DetailsText.Visibility == Visibility.Visible) {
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
    private void OnButtonClicked(DialogButtons button) {
        // A button value with no mapping here leaves result unchanged, but the window still closes
        // and Show returns that value.
        if(button == DialogButtons.OK)
            result = DialogStandardResult.OK;
        else if(button == DialogButtons.No)
            result = DialogStandardResult.No;
        else if(button == DialogButtons.Yes)
            result = DialogStandardResult.Yes;
        else if(button == DialogButtons.Cancel)
            result = DialogStandardResult.Cancel;
        else if(button == DialogButtons.Abort)
            result = DialogStandardResult.Abort;
        else if(button == DialogButtons.Retry)
            result = DialogStandardResult.Retry;

        Close();
    }
}

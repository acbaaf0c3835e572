/*
 * A WPF dialog that shows a caption, title, message, collapsible details and an optional check
 * box, plus buttons and command entries added at run time. Callers set the text properties and
 * call AddOption before Show. Show prepares the panels and icon, opens the window, and returns the
 * chosen option's name and the check box state. Clicking any added option stores its name and
 * closes the window; closing any other way leaves the name null.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using BradaVan.Windows.WPF.Dialogs;
using System.Media;
using System.Windows;
using System.Windows.Controls;

namespace BradaVan.Windows.WPF.Modern.Dialogs
{
    /// <summary>
    /// Interação lógica para ModernComplexDialog.xaml
    /// </summary>
    public partial class ModernComplexDialog : Base.ModernComplexDialogBase, IComplexDialog, IWindow
    {

        public string Caption
        {
            get => (string)CaptionLabel.Content;
            set
            {
                CaptionLabel.Content = value;
            }
        }
        public string Title
        {
            get => TitleText.Text;
            set
            {
                 TitleText.Text = value;
            }
        }
        public string Text
        {
            get => MainText.Text;
            set
            {
                MainText.Text = value;
            }
        }
        public string Details
        {
            get => DetailsText.Text;
            set
            {
                DetailsText.Text = value;
            }
        }
        /// <summary>
        /// Only switches the details text's visibility. The toggle label is picked from this value
        /// in InitDialog, but the arrow icon is changed only by OnDetailsToggled.
        /// </summary>
        public bool DetailsExpanded
        {
            get => DetailsText.Visibility == Visibility.Visible;
            set
            {
                DetailsText.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Left null, these are filled by InitDialog with localized text or an English default. A
        /// non-null value, even an empty string, is kept.
        /// </summary>
        public string DetailsExpandedText { get; set; }
        public string DetailsCollapsedText { get; set; }

        public string CheckBoxText
        {
            get => (string)CheckBox.Content;
            set
            {
                CheckBox.Content = value;
            }
        }
        /// <summary>
        /// The getter needs IsChecked to be non-null, so the check box must not be left in the
        /// indeterminate state.
        /// </summary>
        public bool CheckBoxChecked
        {
            get => CheckBox.IsChecked.Value;
            set
            {
                CheckBox.IsChecked = value;
            }
        }

        public DialogIcon Icon { get; set; }

        /// <summary>
        /// Holds the unlocalized Name of the clicked option, or null if the window was closed
        /// without one.
        /// </summary>
        private string selectedOption;

        public ModernComplexDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Off the UI thread, the call re-enters itself through Dispatcher.Invoke, so controls are
        /// always created on the dialog's thread. Options that are neither DialogButton nor
        /// DialogCommand are ignored, and localize affects only button labels.
        /// </summary>
        public void AddOption(DialogOption option, bool localize)
        {
            if (CheckAccess())
            {
                if(option is DialogButton button)
                {
                    Button btn = new Button();
                    if (button.UseElevationIcon)
                    {
                        // Elevated buttons show a shield icon, with a 6-pixel gap, in front of the
                        // label.
                        StackPanel stackPanel = new StackPanel();
                        stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        var icon = new PackIconBoxIcons() { Kind = PackIconBoxIconsKind.RegularShieldQuarter };
                        icon.Margin = new System.Windows.Thickness(0, 0, 6, 0);
                        stackPanel.Children.Add(icon);
                        var text = new AccessText();
                        text.Text = localize ? I18n.Localize("Button", button.Name) : button.Name;
                        stackPanel.Children.Add(text);
                        btn.Content = stackPanel;
                    }
                    else
                    {
                        btn.Content = localize ? I18n.Localize("Button", button.Name) : button.Name;
                    }
                    btn.Width = 100;
                    btn.Height = 30;
                    btn.Margin = new System.Windows.Thickness(6, 25, 6, 25);
                    // The handler captures the raw Name, not the displayed text, so callers
                    // compare results against their DialogOption names.
                    btn.Click += (s, a) => OnButtonClicked(button.Name);
                    ButtonsPanel.Children.Add(btn);
                }
                else if (option is DialogCommand command)
                {
                    // Commands go to a separate panel and use a right arrow, or a shield when they
                    // need elevation.
                    var c = new ModernCommand();
                    c.Icon = command.UseElevationIcon ? PackIconBoxIconsKind.RegularShieldQuarter : PackIconBoxIconsKind.RegularRightArrowAlt;
                    c.Header = command.Name;
                    c.Info = command.Info;
                    c.Click += (s, a) => OnButtonClicked(command.Name);
                    Commands.Children.Add(c);
                }
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    AddOption(option, localize);
                });
            }
        }

        /// <summary>
        /// InitDialog runs first so panel visibility matches what was set before showing.
        /// selectedOption is reset so a reused dialog closed without a click returns null, not an
        /// old choice.
        /// </summary>
        public override DialogResult Show()
        {
            InitDialog();
            selectedOption = null;
            this.ShowDialog();
            return new DialogResult(selectedOption, CheckBoxChecked);
        }

        protected override void OnDialogLoaded()
        {
            base.OnDialogLoaded();
            // Information plays the Beep sound, Warning and Error play Hand, and other icons are
            // silent.
            switch (Icon)
            {
                case DialogIcon.Information:
                    SystemSounds.Beep.Play();
                    break;
                case DialogIcon.Warning:
                case DialogIcon.Error:
                    SystemSounds.Hand.Play();
                    break;
            }
        }
        private void InitDialog()
        {

            // An empty panel, blank Details or a blank check box label hides that part. For
            // example, Details of "  " hides the toggle.
            Commands.Visibility = Commands.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            ShowDetails.Visibility = !string.IsNullOrWhiteSpace(Details) ? Visibility.Visible : Visibility.Collapsed;
            CheckBox.Visibility = !string.IsNullOrWhiteSpace(CheckBoxText) ? Visibility.Visible : Visibility.Collapsed;
            // Empty and any unlisted value leave IconImage unchanged, so a reused dialog keeps the
            // icon from an earlier Show.
            switch (Icon)
            {
                case DialogIcon.Empty:
                    break;
                case DialogIcon.Shield:
                    var shieldIcon = new PackIconBoxIcons() { Kind = PackIconBoxIconsKind.RegularShieldQuarter, Width = 36, Height = 30 };
                    IconImage.Content = shieldIcon;
                    break;
                case DialogIcon.Information:
                    var infIcon = new PackIconMaterial() { Kind = PackIconMaterialKind.InformationOutline, Width = 36, Height = 30 };
                    IconImage.Content = infIcon;

                    break;
                case DialogIcon.Warning:
                    var warnIcon = new PackIconMaterial() { Kind = PackIconMaterialKind.AlertOutline, Width = 36, Height = 30 };
                    IconImage.Content = warnIcon;
                    break;
                case DialogIcon.Error:
                    var errIcon = new PackIconMaterial() { Kind = PackIconMaterialKind.AlertCircleOutline, Width = 36, Height = 30 };
                    IconImage.Content = errIcon;
                    break;
            }
            if(DetailsText != null)
            {
                if (DetailsCollapsedText == null)
                    DetailsCollapsedText = I18n.IsLoaded ? I18n.Localize("Label", "DetailsCollapsed") : "Show details";
                if (DetailsExpandedText == null)
                    DetailsExpandedText = I18n.IsLoaded ? I18n.Localize("Label", "DetailsExpanded") : "Hide details";
                // The label follows the current state. For example, DetailsExpanded true with I18n
                // not loaded shows "Hide details".
                ShowDetailsLabel.Content = DetailsExpanded ? DetailsExpandedText : DetailsCollapsedText;
            }
        }
        /// <summary>
        /// Swaps visibility, arrow and label together, so the label always offers the opposite of
        /// the current state.
        /// </summary>
        private void OnDetailsToggled(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DetailsText.Visibility == Visibility.Visible)
            {
                ShowDetailsIcon.Kind = PackIconMaterialKind.ArrowDown;
                ShowDetailsLabel.Content = DetailsCollapsedText;
                DetailsText.Visibility = Visibility.Collapsed;
            }
            else
            {
                ShowDetailsIcon.Kind = PackIconMaterialKind.ArrowUp;
                ShowDetailsLabel.Content = DetailsExpandedText;
                DetailsText.Visibility = Visibility.Visible;
            }
        }
        private void OnButtonClicked(string name)
        {
            // The name must be stored before Close so Show can read it once the window is gone.
            selectedOption = name;
            Close();
        }
    }
}

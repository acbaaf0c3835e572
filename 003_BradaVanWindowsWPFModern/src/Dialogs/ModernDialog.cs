using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using BradaVan.Windows.WPF.Dialogs;

namespace BradaVan.Windows.WPF.Modern.Dialogs
{
    /// <summary>
    /// Base class for a Modern Dialog.
    /// </summary>
    public abstract class ModernDialog<T> : CustomDialog, IDialog<T>, IModernDialog
    {
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public abstract T Show();
        /// <summary>
        /// Gets or sets the parent window of the dialog.
        /// </summary>
        public IWindow Parent { get; set; }
        /// <summary>
        /// Gets the Windows handle (HWND) of the window hosting the dialog.
        /// </summary>
        public System.IntPtr Handle => Window == null ? System.IntPtr.Zero : Window.GetHandle();
        /// <summary>
        /// Gets or sets the theme of the dialog.
        /// </summary>
        public FlyoutTheme Theme
        {
            get { return (FlyoutTheme)GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }
        /// <summary>
        /// Gets the modern window hosting the dialog.
        /// </summary>
        public ModernWindow Window { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ModernDialog{T}"/> class.
        /// </summary>
        public ModernDialog()
        {
            System.Windows.ResourceDictionary rd = new System.Windows.ResourceDictionary();
            rd.Source = new System.Uri("/BradaVan.Windows.WPF.Modern;component/styles/controls/ModernFlyout.xaml", System.UriKind.Relative);
            this.Resources.MergedDictionaries.Add(rd);
        }
        /// <summary>
        /// Shows the dialog, with the given parent.
        /// </summary>
        /// <param name="parent">The parent window.</param>
        public T Show(IWindow parent)
        {
            Parent = parent;
            return Show();
        }
        protected void ShowDialog()
        {
            // The parent is either a WPF window wrapping a ModernWindow, or another modern dialog
            // whose own hosting window is used, which lets dialogs nest.
            ModernWindow parent = (Parent as WPFWindow)?.Window as ModernWindow ?? (Parent as IModernDialog)?.Window;

            if (parent != null)
            {
                // The dialog window must be created on the parent's thread. Otherwise the whole
                // method re-runs there, and Show blocks until it finishes.
                if (parent.CheckAccess())
                {

                    Window = new DialogWindow(Theme);
                    Window.Loaded += (s, a) => OnDialogLoaded();
                    // Clears Window on close, so Handle returns zero and a nested dialog can no
                    // longer use this one as its parent.
                    Window.Closed += (s, a) => Window = null;
                    Window.Owner = parent;
                    // Width follows the parent, and height follows the content up to the parent's
                    // height.
                    Window.Width = parent.ActualWidth;
                    Window.MaxHeight = parent.ActualHeight;
                    Window.SizeToContent = System.Windows.SizeToContent.Height;
                    Window.Content = this;

                    // DialogCount counts nested dialogs on the same parent, so the overlay is
                    // shown only for the first one and hidden only after the last closes. For
                    // example, two stacked dialogs take it 0→1→2→1→0, with the overlay shown at
                    // the first step and hidden at the last.
                    if (parent.DialogCount == 0) ShowOverlay(parent);
                    parent.DialogCount++;
                    // Runs a nested modal loop; the count is decremented only after it returns.
                    Window.ShowDialog();
                    parent.DialogCount--;
                    if (parent.DialogCount == 0) HideOverlay(parent);
                }
                else
                {
                    parent.Dispatcher.Invoke(ShowDialog);
                }
            }
            else
            {
                throw new System.Exception("Parent window not found or invalid.");
            }
        }
        /// <summary>
        /// Closes the dialog's window, which ends ShowDialog. It may be called from any thread: the
        /// window is closed on the dialog's UI thread.
        /// </summary>
        public void Close() => Invoke(() => Window?.Close());
        /// <summary>
        /// Called when the dialog window was loaded.
        /// </summary>
        protected virtual void OnDialogLoaded() { }
        /// <summary>
        /// Invokes the given method in the dialog's UI thread.
        /// </summary>
        public void Invoke(System.Action method) => Dispatcher.Invoke(method);
        /// <summary>
        /// Invokes the given method in the dialog's UI thread.
        /// </summary>
        public TResult Invoke<TResult>(System.Func<TResult> method) => Dispatcher.Invoke<TResult>(method);
        /// <summary>
        /// Not awaited: the overlay appears asynchronously while the modal window opens. MahApps'
        /// own overlay is skipped when one of its dialogs is already showing, so it isn't doubled.
        /// </summary>
        private Task ShowOverlay(ModernWindow parent)
        {
            return Task.Factory.StartNew(() =>
            {
                parent.Invoke(() =>
                {
                    parent.SetValue(ModernWindow.IsCloseButtonEnabledWithDialogPropertyKey, true);
                });
            }).ContinueWith(task => parent.Invoke(() =>
            {
                return parent.ActiveDialogContainer.Children.OfType<BaseMetroDialog>().Any() == false
                    ? parent.ShowOverlayAsync()
                    : Task.FromResult<object>(null);
            })).Unwrap();
        }
        private Task HideOverlay(ModernWindow window)
        {
            // Keeps the overlay while a MahApps dialog is still open. Afterwards the parent's
            // close-button setting follows the last remaining MahApps dialog, if there is one.
            var task = window.ActiveDialogContainer.Children.OfType<BaseMetroDialog>().Any() == false
                    ? window.HideOverlayAsync()
                    : Task.FromResult<object>(null);
            task.ContinueWith(task => window.Invoke(() =>
            {
                if (window.ActiveDialogContainer.Children.Count == 0)
                {
                    window.SetValue(ModernWindow.IsCloseButtonEnabledWithDialogPropertyKey, true);
                    window.RestoreFocus();
                }
                else
                {
                    var dialogSettings = window.ActiveDialogContainer.Children.OfType<BaseMetroDialog>().LastOrDefault()?.DialogSettings;
                    window.SetValue(ModernWindow.IsCloseButtonEnabledWithDialogPropertyKey, window.ShowDialogsOverTitleBar || dialogSettings == null || dialogSettings.OwnerCanCloseWithDialog);
                }
            }));
            return task;
        }
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="Theme"/> dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ThemeProperty = System.Windows.DependencyProperty.Register(
            "Theme", typeof(FlyoutTheme), typeof(ModernDialog<T>),
            new System.Windows.FrameworkPropertyMetadata(FlyoutTheme.Accent));
        #endregion
        #region Private classes
        /// <summary>
        /// Borderless, non-resizable window centered on its owner. Every border and glow brush is
        /// bound to the window background resource, so only the dialog content is visible over the
        /// overlay.
        /// </summary>
        private class DialogWindow : ModernWindow
        {
            public DialogWindow(FlyoutTheme theme)
            {
                ShowInTaskbar = false;
                ShowActivated = true;
                Topmost = false;
                ResizeMode = System.Windows.ResizeMode.NoResize;
                WindowStyle = System.Windows.WindowStyle.None;
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                ShowTitleBar = false;
                ShowCloseButton = false;
                WindowTransitionsEnabled = false;
                this.SetFlyoutTheme(theme);
                SetResourceReference(BorderBrushProperty, "WindowBackgroundBrush");
                SetResourceReference(GlowBrushProperty, "WindowBackgroundBrush");
                SetResourceReference(NonActiveBorderBrushProperty, "WindowBackgroundBrush");
                SetResourceReference(NonActiveGlowBrushProperty, "WindowBackgroundBrush");
                SetResourceReference(NonActiveWindowTitleBrushProperty, "WindowBackgroundBrush");
            }
        }
        #endregion
    }
}

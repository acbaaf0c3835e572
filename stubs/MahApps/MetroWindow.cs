// Stand-in for MahApps.Metro's MetroWindow (MahApps.Metro is not served): a plain WPF window with the
// members BradaVan's modern window and dialogs set, and an overlay that dims the window's content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls;

/// <summary>
/// The themes a flyout or dialog can take.
/// </summary>
public enum FlyoutTheme { Adapt, Inverse, Dark, Light, Accent }

public class MetroWindow : Window
{
    public static readonly DependencyProperty ShowTitleBarProperty = Register(nameof(ShowTitleBar), typeof(bool), true);
    public static readonly DependencyProperty ShowCloseButtonProperty = Register(nameof(ShowCloseButton), typeof(bool), true);
    public static readonly DependencyProperty WindowTransitionsEnabledProperty = Register(nameof(WindowTransitionsEnabled), typeof(bool), true);
    public static readonly DependencyProperty ShowDialogsOverTitleBarProperty = Register(nameof(ShowDialogsOverTitleBar), typeof(bool), true);
    public static readonly DependencyProperty GlowBrushProperty = Register(nameof(GlowBrush), typeof(Brush), null);
    public static readonly DependencyProperty NonActiveBorderBrushProperty = Register(nameof(NonActiveBorderBrush), typeof(Brush), null);
    public static readonly DependencyProperty NonActiveGlowBrushProperty = Register(nameof(NonActiveGlowBrush), typeof(Brush), null);
    public static readonly DependencyProperty NonActiveWindowTitleBrushProperty = Register(nameof(NonActiveWindowTitleBrush), typeof(Brush), null);

    private double? opacityBeforeOverlay;

    /// <summary>
    /// Takes its background from the theme's "WindowBackgroundBrush" resource, unless one is set.
    /// </summary>
    public MetroWindow() => SetResourceReference(BackgroundProperty, "WindowBackgroundBrush");

    public bool ShowTitleBar { get => (bool)GetValue(ShowTitleBarProperty); set => SetValue(ShowTitleBarProperty, value); }
    public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
    public bool WindowTransitionsEnabled { get => (bool)GetValue(WindowTransitionsEnabledProperty); set => SetValue(WindowTransitionsEnabledProperty, value); }
    public bool ShowDialogsOverTitleBar { get => (bool)GetValue(ShowDialogsOverTitleBarProperty); set => SetValue(ShowDialogsOverTitleBarProperty, value); }
    public Brush? GlowBrush { get => (Brush?)GetValue(GlowBrushProperty); set => SetValue(GlowBrushProperty, value); }
    public Brush? NonActiveBorderBrush { get => (Brush?)GetValue(NonActiveBorderBrushProperty); set => SetValue(NonActiveBorderBrushProperty, value); }
    public Brush? NonActiveGlowBrush { get => (Brush?)GetValue(NonActiveGlowBrushProperty); set => SetValue(NonActiveGlowBrushProperty, value); }
    public Brush? NonActiveWindowTitleBrush { get => (Brush?)GetValue(NonActiveWindowTitleBrushProperty); set => SetValue(NonActiveWindowTitleBrushProperty, value); }

    /// <summary>
    /// Holds the in-window dialogs; this stand-in shows none there, so it stays empty.
    /// </summary>
    public Grid ActiveDialogContainer { get; } = new Grid();

    /// <summary>
    /// Dims and disables the window's content while a dialog is shown over it.
    /// </summary>
    public Task ShowOverlayAsync()
    {
        if (Content is UIElement content && opacityBeforeOverlay == null)
        {
            opacityBeforeOverlay = content.Opacity;
            content.Opacity = 0.5;
            content.IsEnabled = false;
        }
        return Task.CompletedTask;
    }

    public Task HideOverlayAsync()
    {
        if (Content is UIElement content && opacityBeforeOverlay is double opacity)
        {
            content.Opacity = opacity;
            content.IsEnabled = true;
            opacityBeforeOverlay = null;
        }
        return Task.CompletedTask;
    }

    private static DependencyProperty Register(string name, Type type, object? defaultValue) =>
        DependencyProperty.Register(name, type, typeof(MetroWindow), new PropertyMetadata(defaultValue));
}

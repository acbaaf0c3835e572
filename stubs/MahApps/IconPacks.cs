// Stand-in for MahApps.Metro.IconPacks (not served): icon controls that draw their kind's name as a
// small label instead of the icon's glyph, with only the kinds BradaVan uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks;

public enum PackIconMaterialKind
{
    Drag, ChevronDown, ChevronUp, ArrowDown, ArrowUp, WarningCircleOutline, CloseCircleOutline, CloseOctagonOutline,
    InformationOutline, AlertOutline, AlertCircleOutline
}

public enum PackIconBoxIconsKind { SolidShield, RegularShieldQuarter, RegularRightArrowAlt }

public abstract class PackIconControl<TKind> : ContentControl where TKind : struct, Enum
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(TKind), typeof(PackIconControl<TKind>),
        new PropertyMetadata(default(TKind), (d, e) => ((ContentControl)d).Content = e.NewValue.ToString()));

    public TKind Kind { get => (TKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }

    /// <summary>
    /// Shows the default kind from the start, since no change callback runs for it.
    /// </summary>
    protected PackIconControl() => Content = default(TKind).ToString();
}

public class PackIconMaterial : PackIconControl<PackIconMaterialKind> { }

public class PackIconBoxIcons : PackIconControl<PackIconBoxIconsKind> { }

/*
 * Builds a left-aligned button whose content is a horizontal panel: an icon, then a bold header
 * stacked over a wrapping info line. Icon, Header and Info read and write those private child
 * controls, so setting them changes what the button shows without rebuilding its content.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;

namespace BradaVan.Windows.WPF.Modern;

/// <summary>A clickable command: an icon beside a header and its information.</summary>
public class ModernCommand : Button {
	private readonly PackIconBoxIcons icon = new() { Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
	private readonly TextBlock header = new() { FontWeight = FontWeights.Bold };
	private readonly TextBlock info = new() { TextWrapping = TextWrapping.Wrap };

	public ModernCommand() {
		HorizontalContentAlignment = HorizontalAlignment.Left;
		Margin = new Thickness(0, 3, 0, 3);
		StackPanel texts = new();
		texts.Children.Add(header);
		texts.Children.Add(info);
		StackPanel panel = new() { Orientation = Orientation.Horizontal };
		panel.Children.Add(icon);
		panel.Children.Add(texts);
		Content = panel;
	}

	public PackIconBoxIconsKind Icon {
		get => icon.Kind;
		set => icon.Kind = value;
	}

	public string Header {
		get => header.Text;
		set => header.Text = value;
	}

	public string Info {
		get => info.Text;
		set {
			info.Text = value;
			// An empty or null info collapses its text block, so a command with only a header
			// takes no blank line under it.
			info.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}

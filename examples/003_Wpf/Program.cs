// A modern WPF program: an AppBase subclass builds its ModernApp, then shows one ModernWindow with a
// ColorBox and a button that opens a ModernMessageDialog. It builds anywhere and runs on Windows.
using System.Windows;
using System.Windows.Controls;
using BradaVan.Windows.WPF;
using BradaVan.Windows.WPF.Dialogs;
using BradaVan.Windows.WPF.Modern;
using BradaVan.Windows.WPF.Modern.Dialogs;

namespace Example.Wpf;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        ExampleProgram program = new();
        program.Startup += (_, _) => new MainWindow().Show();
        program.Run();
    }
}

/// <summary>The program: its core app is an <see cref="ExampleApp" />.</summary>
public class ExampleProgram : AppBase
{
    protected override ModernApp CreateApp() => new ExampleApp();
}

public class ExampleApp : ModernApp
{
    protected override void OnElevationRequired(string message) => MessageBox.Show(message);
}

public class MainWindow : ModernWindow
{
    private readonly ColorBox colorBox = new() { Margin = new Thickness(12) };

    public MainWindow()
    {
        Title = "BradaVan WPF example";
        Width = 420;
        Height = 200;
        colorBox.Color = System.Drawing.Color.SteelBlue;
        colorBox.ColorChanged += color => Title = "Color: " + color.Name;
        Button open = new() { Content = "Open a dialog", Margin = new Thickness(12) };
        open.Click += (_, _) => OpenDialog();
        StackPanel panel = new();
        panel.Children.Add(colorBox);
        panel.Children.Add(open);
        Content = panel;
    }

    private void OpenDialog()
    {
        ModernMessageDialog dialog = new()
        {
            Caption = "Example",
            Title = "The chosen color",
            Text = colorBox.ColorText,
            Buttons = DialogButtons.OK | DialogButtons.Cancel,
            Icon = DialogIcon.Info
        };
        Title = "Dialog result: " + dialog.Show(new WPFWindow(this));
    }
}

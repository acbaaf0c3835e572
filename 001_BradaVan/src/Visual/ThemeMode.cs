/*
 * Lists the theme choices: light, dark, or accent-colored.
 */
namespace BradaVan.Visual;

public enum ThemeMode {
    Light, Dark, Accent
}

namespace BradaVan;

/// <summary>
/// The running app's localisation (its <see cref="I18nManager" />), for code that has no app at hand.
/// Keys are "Category.Name".
/// </summary>
public static class I18n
{
	/// <summary>
	/// Whether the running app has a language loaded.
	/// </summary>
	public static bool IsLoaded => App.Current?.I18n?.CurrentLanguage != null;

	public static string Localize(string category, string name) => App.Current?.I18n?.Localize(category + "." + name) ?? category + "." + name;

	/// <summary>
	/// Localizes a name whose category is the object's type name.
	/// </summary>
	public static string Localize(object obj, string name) => Localize(obj.GetType().Name, name);
}

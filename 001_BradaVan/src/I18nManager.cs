using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BradaVan.IO;
using ResourceManager = BradaVan.IO.ResourceManager;

namespace BradaVan;

/// <summary>
/// An application's internationalization (I18n).
/// </summary>
public class I18nManager
{
	/// <summary>
	/// The default language's code.
	/// </summary>
	public const string DefaultLanguageCode = "en-US";

	/// <summary>
	/// Gets the supported languages.
	/// </summary>
	public List<string> SupportedLanguages { get; } = new List<string>();
	private readonly ResourceManager resourceManager;

	private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

	/// <summary>
	/// Creates a new app internationalization.
	/// </summary>
	/// <param name="resourceManager"> The application's resource manager.</param>
	public I18nManager(ResourceManager resourceManager) {
		this.resourceManager = resourceManager;

		// Supported languages filtering
		foreach(ResourcePath langF in this.resourceManager.GetAllResources($"lang/*.{IOUtil.GetFormatExtension<LangFile>()}")) {
			string lang = Path.GetFileNameWithoutExtension(langF.Path);
			if(!SupportedLanguages.Contains(lang)) SupportedLanguages.Add(lang);
		}
	}

	/// <summary>
	/// Gets the name of a language from its IETF language tag code.
	/// </summary>
	public static string GetLanguageName(string code) {
		// Unknown codes come back unchanged rather than as an error.
		CultureInfo? culture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name.Equals(code, StringComparison.OrdinalIgnoreCase));

		if(culture == null) return code;

		return culture.NativeName;
	}

	/// <summary>
	/// Gets the application's default language.
	/// </summary>
	public string? DefaultLanguage {
		get {
			if(!SupportedLanguages.Contains(DefaultLanguageCode)) {
				// If en-US has no lang file, the first language found becomes the default; with no
				// lang files at all it is null.
				return SupportedLanguages.Count > 0 ? SupportedLanguages[0] : null;
			} else {
				return DefaultLanguageCode;
			}
		}
	}
	/// <summary>
	/// Gets the currently loaded language.
	/// </summary>
	public string? CurrentLanguage { get; private set; }

	/// <summary>
	/// Triggered whenever the I18n is reloaded.
	/// </summary>
	public event Action<I18nManager>? Reload;

	/// <summary>
	/// Loads an application's app lang into memory (translations).
	/// </summary>
	/// <param name="code">IETF language tag</param>
	public void LoadLanguage(string code) {
		Log.Info($"Loading language '{code}'...");

		// Clear
		entries.Clear();

		// Load default language base translations
		if(DefaultLanguage != null) LoadLangFiles(DefaultLanguage);

		// Check language
		if(code != DefaultLanguage) {
			if(SupportedLanguages.Contains(code)) {
				// Load language translations
				LoadLangFiles(code);
				this.CurrentLanguage = code;
			} else {
				// An unsupported code still leaves default-language entries loaded and reports the
				// default as current.
				Log.Warn("Language " + code + " is not supported.");
				this.CurrentLanguage = DefaultLanguage;
			}
		} else {
			this.CurrentLanguage = DefaultLanguage;
		}

		Reload?.Invoke(this);
	}

	/// <summary>
	/// Localizes the given message identifier to the currently loaded language.
	/// </summary>
	/// <param name="key">The message identifier to localize.</param>
	/// <param name="format">An array of object to add as arguments by using a <see cref="string.Format(string, object?[?])" /> call.</param>
	/// <returns>The localized string (or the provided string if no localization could be found).</returns>
	public string Localize(string key, params object[] format) {
		if(entries.TryGetValue(key, out string? value)) {
			// A translation with placeholders but too few arguments makes string.Format throw
			// FormatException.
			return string.Format(value, format);
		} else {
			return key;
		}
	}

	/// <summary>
	/// Gets a language message, an observable value whose value is localized automatically each time the <see cref="I18nManager.Reload" /> event is triggered.
	/// </summary>
	/// <param name="key">The message identifier to localize.</param>
	/// <param name="format">An array of object to add as arguments by using a <see cref="string.Format(string, object?[?])" /> call.</param>
	/// <returns>The <see cref="LocalizedMessage" /> instance.</returns>
	public LocalizedMessage GetMessage(string key, params object[] format) => new LocalizedMessage(this, key, format);

	/// <summary>
	/// Reloads the currently loaded language.
	/// </summary>
	public void ReloadLanguage() {
		if(CurrentLanguage != null) LoadLanguage(CurrentLanguage);
		else Log.Warn("Cannot reload I18nManager language as no language was loaded.");
	}

	private void LoadLangFiles(string code) {
		foreach(ResourcePath file in resourceManager.GetAllResources(Path.Combine("lang", code + "." + IOUtil.GetFormatExtension<LangFile>()))) {
			using Stream stream = resourceManager.GetResourceStream(file);

			try {
				LangFile lang = new LangFile(stream);
				foreach(var (key, value) in lang.Entries) {
					// Later files overwrite earlier keys, so load order decides which translation
					// wins.
					entries[key] = value;
				}
			} catch(IOException e) {
				Log.Error("Unable to load lang file " + file + ": " + e);
			}
		}
	}
}

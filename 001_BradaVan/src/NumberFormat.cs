/*
 * Turns byte counts and second counts into short text, such as "1.50 KB" or "2 minutes remaining".
 * The unit words come from the app's I18nManager, with English fallbacks. Every public method
 * loads them lazily through Initialize. Once loaded, they are refreshed on each Reload event.
 */
using System;

namespace BradaVan;

public static class NumberFormat
{
	/// <summary>
	/// Set only once an I18nManager was found and subscribed to. While there is none, each call
	/// runs Initialize again, so the fallbacks stay in use until one appears.
	/// </summary>
	private static bool initialized;
	private static string byteSymbol;
	private static string second;
	private static string minute;
	private static string hour;
	private static string remaining;
	private static string remainingPlural;

	/// <summary>
	/// Uses binary units, where each step is a factor of 1024. For example, 1536 is at least 1024
	/// and below 1048576, so it becomes 1.5 and is shown as "1.50 KB". Negative sizes fall into the
	/// plain byte branch.
	/// </summary>
	public static string GetSize(double size)
	{
		if (!initialized)
		{
			Initialize();
		}
		if (size < 1024)
		{
			return Format(size) + " " + byteSymbol;
		}
		if (size < 1048576)
		{
			return Format(size / 1024.0) + " K" + byteSymbol;
		}
		if (size < 1073741824)
		{
			return Format(size / 1048576.0) + " M" + byteSymbol;
		}
		return Format(size / 1073741824.0) + " G" + byteSymbol;
	}

	/// <summary>
	/// Truncates to the largest whole unit, so 90 becomes "1 minute" and 7199 becomes "1 hour". The
	/// plural is made by appending "s" to the localized word, and it is chosen by comparing the
	/// formatted text with "1".
	/// </summary>
	public static string GetTime(long seconds)
	{
		if (!initialized)
		{
			Initialize();
		}
		if (seconds < 60)
		{
			string text = Format(seconds);
			return text + ((text == "1") ? (" " + second) : (" " + second + "s"));
		}
		if (seconds < 3600)
		{
			string text2 = Format(seconds / 60);
			return text2 + ((text2 == "1") ? (" " + minute) : (" " + minute + "s"));
		}
		string text3 = Format(seconds / 3600);
		return text3 + ((text3 == "1") ? (" " + hour) : (" " + hour + "s"));
	}

	/// <summary>
	/// Follows the same unit and plural rules as GetTime, then adds the singular or plural
	/// "remaining" word.
	/// </summary>
	public static string GetRemainingTime(long seconds)
	{
		if (!initialized)
		{
			Initialize();
		}
		if (seconds < 60)
		{
			string text = Format(seconds);
			return text + ((text == "1") ? (" " + second + " " + remaining) : (" " + second + "s " + remainingPlural));
		}
		if (seconds < 3600)
		{
			string text2 = Format(seconds / 60);
			return text2 + ((text2 == "1") ? (" " + minute + " " + remaining) : (" " + minute + "s " + remainingPlural));
		}
		string text3 = Format(seconds / 3600);
		return text3 + ((text3 == "1") ? (" " + hour + " " + remaining) : (" " + hour + "s " + remainingPlural));
	}

	private static void Initialize()
	{
		I18nManager i18n = App.Current?.I18n;
		byteSymbol = i18n?.Localize("NumberFormat.Byte") ?? "B";
		second = i18n?.Localize("NumberFormat.Second") ?? "second";
		minute = i18n?.Localize("NumberFormat.Minute") ?? "minute";
		hour = i18n?.Localize("NumberFormat.Hour") ?? "hour";
		remaining = i18n?.Localize("NumberFormat.Remaining") ?? "remaining";
		remainingPlural = i18n?.Localize("NumberFormat.RemainingPlural") ?? "remaining";
		// Subscribes only once. A call made from OnI18nReload finds initialized already true, so
		// the handler is not added twice.
		if (i18n != null && !initialized)
		{
			i18n.Reload += OnI18nReload;
			initialized = true;
		}
	}

	private static void OnI18nReload(I18nManager manager)
	{
		Initialize();
	}

	private static string Format(long number)
	{
		return number.ToString("0");
	}

	/// <summary>
	/// Fewer decimals as the value grows: 3.14159 gives "3.14", 42.5 gives "42.5", 512.3 gives
	/// "512".
	/// </summary>
	private static string Format(double number)
	{
		if (!(number >= 10.0))
		{
			return number.ToString("0.00");
		}
		if (!(number >= 100.0))
		{
			return number.ToString("0.0");
		}
		return number.ToString("0");
	}
}

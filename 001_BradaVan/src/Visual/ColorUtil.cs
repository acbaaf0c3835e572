namespace BradaVan.Visual;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;

/// <summary>
/// Utility class for System.Drawing.Color
/// </summary>
public static class ColorUtil
{
	/// <summary>
	/// Parses a hex color code (ex: "#ffffff", "#ffffffff")
	/// </summary>
	public static Color Parse(string value)
	{
		// Only input starting with '#' is read as hex. Anything else is tried as a KnownColor name
		// such as "Red". Enum.TryParse is case-sensitive here and also accepts numeric strings.
		if (value.StartsWith(value: "#"))
		{
			// Nine characters means '#AARRGGBB', so alpha comes first: "#80ff0000" is
			// half-transparent red. Seven characters means '#RRGGBB', with alpha fixed at 255.
			if (value.Length == 9)
				return FromARGB(
					argb: uint.Parse(
						s: value[1..],
						style: NumberStyles.HexNumber
					)
				);

			else if (value.Length == 7)
				return FromRGB(
					rgb: uint.Parse(
						s: value[1..],
						style: NumberStyles.HexNumber
					)
				);

			else
				throw new FormatException(
					"Invalid hex color format"
				);
		}

		else if (Enum.TryParse(value, out KnownColor kcolor))
			return Color.FromKnownColor(
				color: kcolor
			);

		throw new FormatException(
			"Unknown color"
		);
	}

	/// <summary>
	/// Writes a color as ColorUtil.Parse reads it: "#rrggbb" when opaque, "#aarrggbb" otherwise
	/// </summary>
	public static string ToStringColor(this Color color) =>
		color.A == 0xff ? $"#{color.R:x2}{color.G:x2}{color.B:x2}" : $"#{color.A:x2}{color.R:x2}{color.G:x2}{color.B:x2}";

	/// <summary>
	/// Converts a 24-bit integer (16 777 216 possible values) to a System.Drawing.Color
	/// </summary>
	public static Color FromRGB(uint rgb) =>
		FromARGB(
			a: 0xff,
			r: (int)(rgb >> 16) & 0xff,
			g: (int)(rgb >> 8) & 0xff,
			b: (int)rgb & 0xff
		);

	/// <summary>
	/// Converts three 8-bit integers (2^8 = 256 possible values over 3 levels) to a System.Drawing.Color
	/// </summary>
	public static Color FromRGB(
		int r,
		int g,
		int b
	)
	{
		// Out-of-range channels are clamped, not rejected: -5 becomes 0 and 300 becomes 255.
		r = Math.Clamp(
			value: r,
			min: 0,
			max: 0xff
		);
		g = Math.Clamp(
			value: g,
			min: 0,
			max: 0xff
		);
		b = Math.Clamp(
			value: b,
			min: 0,
			max: 0xff
		);

		return Color.FromArgb(
			alpha: 0xff,
			red: r,
			green: g,
			blue: b
		);
	}

	/// <summary>
	/// Converts a 32-bit integer (4 294 967 296 possible values) to a System.Drawing.Color
	/// </summary>
	public static Color FromARGB(
		uint argb
	) => FromARGB(
		a: (int)(argb >> 24) & 0xff,
		r: (int)(argb >> 16) & 0xff,
		g: (int)(argb >> 8) & 0xff,
		b: (int)argb & 0xff
	);

	/// <summary>
	/// Converts four 8-bit intergers (2^8 = 256 possible values over 4 levels) to a System.Drawing.Color
	/// </summary>
	public static Color FromARGB(
		int a,
		int r,
		int g,
		int b
	)
	{
		a = Math.Clamp(
			value: a,
			min: 0,
			max: 0xff
		);
		r = Math.Clamp(
			value: r,
			min: 0,
			max: 0xff
		);
		g = Math.Clamp(
			value: g,
			min: 0,
			max: 0xff
		);
		b = Math.Clamp(
			value: b,
			min: 0,
			max: 0xff
		);

		return Color.FromArgb(
			alpha: a,
			red: r,
			green: g,
			blue: b
		);
	}

	/// <summary>
	/// Converts a color using the HSV color mode
	/// </summary>
	public static Color FromHSV(
		double hue,
		double saturation,
		double value
	) => FromAHSV(
			a: 255,
			hue,
			saturation,
			value
		);

	/// <summary>
	/// Converts a color using the HSV color mode
	/// </summary>
	#pragma warning disable CA1305
	[SuppressMessage("Globalization", "CA1305:Specify IFormatProvider")]
	public static Color FromAHSV(
		int a,
		double hue,
		double saturation,
		double value
	)
	{
		a = Math.Clamp(
			value: a,
			min: 0,
			max: 0xff
		);
		// Hue is clamped, not wrapped, so -30 becomes 0 rather than 330.
		hue = Math.Clamp(
			value: hue,
			min: 0,
			max: 360
		);
		saturation = Math.Clamp(
			value: saturation,
			min: 0,
			max: 1
		);
		value = Math.Clamp(
			value: value,
			min: 0,
			max: 1
		);

		// The hue picks one of six 60-degree sectors, and f is the position within it, from 0 up
		// to but not including 1. Hue 360 gives sector 6, which % 6 maps back to sector 0.
		int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
		double f = hue / 60 - Math.Floor(hue / 60);

		// Scaling to 0..255 first makes v, p, q and t channel values. Example: hue 90, saturation
		// 1, value 1 gives sector 1, f 0.5, v 255, p 0, q 128 (Convert.ToInt32 rounds 127.5 to
		// even), so the colour is (128, 255, 0).
		value *= 255;
		int v = Convert.ToInt32(value);
		int p = Convert.ToInt32(value * (1 - saturation));
		int q = Convert.ToInt32(value * (1 - (f * saturation)));
		int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

		if (hi == 0)
			return Color.FromArgb(
				alpha: a,
				red: v,
				green: t,
				blue: p
			);

		else if (hi == 1)
			return Color.FromArgb(
				alpha: a,
				red: q,
				green: v,
				blue: p
			);

		else if (hi == 2)
			return Color.FromArgb(
				alpha: a,
				red: p,
				green: v,
				blue: t
			);

		else if (hi == 3)
			return Color.FromArgb(
				alpha: a,
				red: p,
				green: q,
				blue: v
			);

		else if (hi == 4)
			return Color.FromArgb(
				alpha: a,
				red: t,
				green: p,
				blue: v
			);

		else
			return Color.FromArgb(
				alpha: a,
				red: v,
				green: p,
				blue: q
			);
	}
	#pragma warning restore CA1305
}

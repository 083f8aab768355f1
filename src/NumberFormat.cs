using System;

/// <summary>
/// Writes large quantities shortened to a scale name, e.g. 1234567 as "1.235 Million".
/// </summary>
public static class NumberFormat
{
	private static readonly string[] LongNames = { "Thousand", "Million", "Billion", "Trillion", "Quadrillion", "Quintillion", "Sextillion", "Septillion", "Octillion", "Nonillion", "Decillion" };

	private static readonly string[] ShortNames = { "K", "M", "B", "T", "q", "Q", "s", "S", "O", "N", "D" };

	/// <summary>
	/// As CurrencyString writes it: below 999999 with group separators, above it shortened with the
	/// scale's name and 3 decimals.
	/// </summary>
	public static string Convert ( double value )
	{
		return Convert ( value , 999999 , true , 3 );
	}

	/// <summary>
	/// Values below threshold are written whole with group separators. Larger ones are divided by
	/// the largest power of a thousand that leaves at least 1 and written with that many decimals
	/// and the scale's long name ("Million") or short one ("M"). Past the named scales come letter
	/// pairs: AA, AB, ...
	/// </summary>
	public static string Convert ( double value , double threshold , bool longNames , int decimals )
	{
		if ( Math.Abs ( value ) < threshold )
		{
			return value.ToString ( "N0" );
		}

		var scaled = Math.Abs ( value ) / 1000;
		var scale = 0;
		// Rounded, so 999999.9 Thousand becomes 1.000 Million and not 1000.000 Thousand.
		while ( Math.Round ( scaled , decimals ) >= 1000 )
		{
			scaled /= 1000;
			scale++;
		}

		string name;
		if ( scale < LongNames.Length )
		{
			name = longNames ? LongNames [ scale ] : ShortNames [ scale ];
		}
		else
		{
			var letters = scale - LongNames.Length;
			name = string.Concat ( (char)( 'A' + letters / 26 % 26 ) , (char)( 'A' + letters % 26 ) );
		}

		return string.Format ( "{0}{1} {2}" , value < 0 ? "-" : string.Empty , scaled.ToString ( "F" + decimals ) , name );
	}
}

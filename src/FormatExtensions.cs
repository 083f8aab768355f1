/*
 * Formats money below 999999 as a grouped whole number with N0. Values of 999999 and above are
 * shortened through NumberFormat.Convert.
 */
using Platforms;
using UnityEngine;

public static class FormatExtensions
{
	public static string CurrencyString ( this double money )
	{
		return money < 999999
			?  money.ToString ( "N0" )
			: NumberFormat.Convert ( money , 999999 , true , 3 );
	}

	public static string CurrencyString ( this int money )
	{
		return money >= 999999
			? NumberFormat.Convert ( money , 999999 , true , 3 )
			: money.ToString ( "N0" );
	}
}

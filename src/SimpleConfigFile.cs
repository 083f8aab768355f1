using System.Collections.Generic;

/// <summary>
/// Reads "key=value" text, one entry a line, as the localization tables are written. Keys may hold
/// spaces, dots and apostrophes, so a line is split at its first '=' only.
/// </summary>
public static class SimpleConfigFile
{
	/// <summary>
	/// Lines without '=' are skipped; a key given twice keeps its last value. With trim, spaces
	/// around keys and values are dropped.
	/// </summary>
	public static Dictionary<string, string> LoadConfigString ( string text , bool trim )
	{
		var entries = new Dictionary<string, string> ();
		foreach ( var rawLine in text.Split ( '\n' ) )
		{
			var line = rawLine.TrimEnd ( '\r' );
			var separator = line.IndexOf ( '=' );
			if ( separator < 0 )
			{
				continue;
			}

			var key = line.Substring ( 0 , separator );
			var value = line.Substring ( separator + 1 );
			if ( trim )
			{
				key = key.Trim ();
				value = value.Trim ();
			}
			entries [ key ] = value;
		}
		return entries;
	}
}

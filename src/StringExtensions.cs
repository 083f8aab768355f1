using System;

/// <summary>
/// String extensions.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// To the enum.
    /// </summary>
    /// <returns>The enum.</returns>
    /// <param name="strEnumValue">String enum value.</param>
    /// <typeparam name="TEnum">The 1st type parameter.</typeparam>
    public static TEnum ToEnum<TEnum> (this string strEnumValue)
    {
        try
        {
            // Matching ignores case. A null string throws ArgumentNullException, which derives
            // from ArgumentException, so it is caught below as well.
            return (TEnum) Enum.Parse (typeof (TEnum), strEnumValue, true);
        }
        catch (ArgumentException)
        {
            // Gives the value 0 even when the enum declares no member with that value.
            return (TEnum) Enum.ToObject (typeof (TEnum), 0);
        }
    }

    /// <summary>
    /// To the enum.
    /// </summary>
    /// <returns>The enum.</returns>
    /// <param name="strEnumValue">String enum value.</param>
    /// <param name="defaultValue">Default value.</param>
    /// <typeparam name="TEnum">The 1st type parameter.</typeparam>
    public static TEnum ToEnum<TEnum> (this string strEnumValue, TEnum defaultValue)
    {
        try
        {
            return (TEnum) Enum.Parse (typeof (TEnum), strEnumValue, true);
        }
        catch (ArgumentException)
        {
            // Covers unknown names, null input, and a TEnum that is not an enum type.
            return defaultValue;
        }
    }
}

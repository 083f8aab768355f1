using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collections extensions.
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// Gets the random item.
    /// </summary>
    /// <returns>Item.</returns>
    /// <param name="list">List.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public static T Random<T> (this List<T> list)
    {
        // Unity's int Range excludes the maximum, so the index is 0..Count-1. An empty list has no
        // valid index, so the indexer throws.
        var randomIndex = UnityEngine.Random.Range (0, list.Count);
        return list [randomIndex];
    }

    /// <summary>
    /// Try and get the value for the specified key in the dictionary, if not found return the default value.
    /// </summary>
    /// <param name="dictionary">The dictionary itself, could be null.</param>
    /// <param name="key">The lookup key</param>
    /// <param name="defaultValue">The default value to fallback if the key-value pair is not found.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    /// <typeparam name="U">The 2nd type parameter.</typeparam>
    public static U TryGetValue<T, U> (this IDictionary<T, U> dictionary, T key, U defaultValue)
    {
        // Only this overload accepts a null dictionary. The other helpers call into the dictionary
        // directly.
        if (dictionary == null)
        {
            return defaultValue;
        }

        U value;
        return dictionary.TryGetValue (key, out value) ? value : defaultValue;
    }

    /// <summary>
    /// The call form TryGetValue(key): the value for the key, or the type's default if not found.
    /// </summary>
    public static U TryGetValue<T, U> (this IDictionary<T, U> dictionary, T key)
    {
        return dictionary.TryGetValue (key, default (U));
    }

    /// <summary>
    /// The call form TryGetValue(key, 0) on byte values (flags), where an int literal stops U being inferred.
    /// </summary>
    public static byte TryGetValue<T> (this IDictionary<T, byte> dictionary, T key, byte defaultValue)
    {
        return TryGetValue<T, byte> (dictionary, key, defaultValue);
    }

    /// <summary>
    /// Retrieve the Value from Key-Value pair in dictionary.  If the Key does not exist, add a new entry and then return the Value.
    /// </summary>
    /// <returns>The value.</returns>
    /// <param name="dictionary">Dictionary.</param>
    /// <param name="key">Key.</param>
    /// <typeparam name="TKey">The 1st type parameter.</typeparam>
    /// <typeparam name="TValue">The 2nd type parameter.</typeparam>
    public static TValue TryGetAddValue<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        TValue value;
        if (dictionary.TryGetValue (key, out value))
        {
            return value;
        }

        // The new value is created only when the key is missing. The same instance is stored and
        // returned, so later changes to a reference-type value are seen through the dictionary.
        value = new TValue ();
        dictionary.Add (key, value);
        return value;
    }

    /// <summary>
    /// Retrieve the Value from Key-Value pair in dictionary.  If the Key does not exist, add a new entry and then return the Value.
    /// </summary>
    /// <returns>The value.</returns>
    /// <param name="dictionary">Dictionary.</param>
    /// <param name="key">Key.</param>
    /// <param name="value">Default value.</param>
    /// <typeparam name="TKey">The 1st type parameter.</typeparam>
    /// <typeparam name="TValue">The 2nd type parameter.</typeparam>
    public static TValue TryGetAddValue<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        // The value argument is used only when the key is absent. An existing entry wins and is
        // returned unchanged.
        TValue existingValue;
        if (dictionary.TryGetValue (key, out existingValue))
        {
            return existingValue;
        }

        dictionary.Add (key, value);
        return value;
    }

    /// <summary>
    /// Try and add the specified key-value pair to the dictionary.
    /// If the key already exists in the dictionary, the value will just be ignored.
    /// </summary>
    /// <returns>The add if key not exists.</returns>
    /// <param name="dictionary">Dictionary.</param>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    /// <typeparam name="TKey">The 1st type parameter.</typeparam>
    /// <typeparam name="TValue">The 2nd type parameter.</typeparam>
    public static void TryAddValue<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        // Checking first avoids the ArgumentException that Add throws on a duplicate key, and it
        // keeps the old value.
        if (!dictionary.ContainsKey (key))
        {
            dictionary.Add (key, value);
        }
    }

    /// <summary>
    /// Adds a key-value pair to the dictionary if the key does not already exist, or optionally replace the key-value
    /// pair, if the key already exists.
    /// </summary>
    /// <returns>The add if key not exists.</returns>
    /// <param name="dictionary">Dictionary.</param>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    /// <param name="overwriteValueIfKeyExists">If set to <c>true</c> overwrite value if key exists.</param>
    /// <typeparam name="TKey">The 1st type parameter.</typeparam>
    /// <typeparam name="TValue">The 2nd type parameter.</typeparam>
    public static void TryAddValue<TKey, TValue> (this IDictionary<TKey, TValue> dictionary, TKey key, TValue value, bool overwriteValueIfKeyExists)
    {
        // With overwriteValueIfKeyExists false, this behaves like the three-argument overload.
        if (!dictionary.ContainsKey (key))
        {
            dictionary.Add (key, value);
        } else if (overwriteValueIfKeyExists)
        {
            dictionary [key] = value;
        }
    }

    /// <summary>
    /// The call form ForEach(action) on any sequence, as List has it.
    /// </summary>
    public static void ForEach<T> (this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action (item);
        }
    }
}

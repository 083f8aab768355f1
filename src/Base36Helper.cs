/*
 * Converts non-negative numbers to and from base 36 with the digits 0-9 and then uppercase A-Z.
 * Decoding walks the string from its last character and adds each digit's CharList index times 36
 * raised to its place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class Base36Helper {
  const string CharList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
  /// <summary>
  /// Encode a non-negative number as a base 36 string
  /// </summary>
  public static string Encode(long input) {
    if (input < 0) {
      throw new ArgumentOutOfRangeException("input", input, "Input cannot be negative");
    }

    char[] clistarr = CharList.ToCharArray();
    if (input == 0) {
      return clistarr[0].ToString();
    }

    // Digits come out least significant first, so a stack reverses them. For example, 71 yields 35
    // ('Z') and then 1 ('1'), and the stack returns "1Z".
    var result = new Stack<char>();
    while (input != 0) {
      result.Push(clistarr[input % 36]);
      input /= 36;
    }

    return new string(result.ToArray());
  }

  /// <summary>
  /// Decodes a base 36 string into a Long (System.Long) result (we don't support bigint)
  /// </summary>
  /// <param name="input">base 36 string to decode</param>
  /// <returns>a base 10 long representation</returns>
  public static long ToLong(string input) {
    char[] charArray = input.Reverse().ToArray();
    long result = 0;
    int pos = 0;
    foreach (char c in charArray) {
      // A character outside CharList, including any lowercase letter, has index -1 and subtracts
      // its place value.
      result += CharList.IndexOf(c) * (long)Math.Pow(36, pos);
      pos++;
    }
    return result;
  }

  public static int ToInt(string input) {
    char[] charArray = input.Reverse().ToArray();
    int result = 0;
    int pos = 0;
    foreach (char c in charArray) {
      // The int sum wraps from the seventh digit on, because 36^6 = 2176782336 exceeds
      // int.MaxValue.
      result += CharList.IndexOf(c) * Pow(36, pos);
      pos++;
    }
    return result;
  }

  public static uint ToUint(string input) {
    char[] charArray = input.Reverse().ToArray();
    uint result = 0;
    uint pos = 0;
    foreach (char c in charArray) {
      result += (uint)CharList.IndexOf(c) * Pow(36, pos);
      pos++;
    }
    return result;
  }

  //because math.pow and uint don't play nice together...
  public static int Pow(int x, int pow) {
    // Exponentiation by squaring. For Pow(36, 2), bit 0 is clear so x is squared to 1296, then bit
    // 1 multiplies 1296 into ret.
    int ret = 1;
    while (pow != 0) {
      if ((pow & 1) == 1)
        ret *= x;
      x *= x;
      pow >>= 1;
    }
    return ret;
  }
  public static uint Pow(uint x, uint pow) {
    uint ret = 1;
    while (pow != 0) {
      if ((pow & 1) == 1)
        ret *= x;
      x *= x;
      pow >>= 1;
    }
    return ret;
  }
}

/*
 * Flag tests on enums that compare both values as ints and return false, rather than throwing,
 * when a conversion or cast fails.
 */
using System;

public static class EnumExtensions
{
    public static bool Has<T> (this Enum container, T flag)
    {
        try
        {
            var flagInt = Convert.ToInt32 (flag);
            var containerInt = Convert.ToInt32 (container);
            // A negative flag requires the container's bits to be a subset of it; otherwise every
            // flag bit must be set, e.g. container 6, flag 2: 6 & 2 = 2, true.
            return flagInt < 0
                ? (containerInt & flagInt) == containerInt
                : (containerInt & flagInt) == flagInt;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // Enum.HasFlag is missing on .NET 3.5: the code's HasFlag calls are Has under the framework's name.
    public static bool HasFlag<T> (this Enum container, T flag)
    {
        return Has (container, flag);
    }

    public static bool Is<T> (this Enum type, T flag)
    {
        try
        {
            return (int) (object) type == (int) (object) flag;
        }
        catch
        {
            return false;
        }
    }
}

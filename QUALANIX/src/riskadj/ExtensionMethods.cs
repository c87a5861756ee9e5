using System;
using System.Data;
using System.Linq;

namespace QUALANIX.riskadj
{
  public static class ExtensionMethods
  {
    /// <summary>
    /// Determines whether an item is between two others (inclusive).
    /// E.g. 1.Between(3, 5) = False; 3.Between(3, 5) = True; 5.Between(5, 3) = False
    /// </summary>
    public static bool Between(this int item, int low, int hi)
    {
      return item >= low && item <= hi;
    }

    /// <summary>
    /// Determines whether an item is between two others (inclusive).
    /// E.g. 1.Between(3, 5) = False; 3.Between(3, 5) = True; 5.Between(5, 3) = False
    /// </summary>
    public static bool Between<T>(this T item, T low, T hi) where T : IComparable
    {
      // Reversed bounds always give false, since no item is both at least low and at most hi.
      return item.CompareTo(low) >= 0 && item.CompareTo(hi) <= 0;
    }

    /// <summary>
    /// Determines whether at least one of two or more strings are contained within a string
    /// array, ignoring case.
    /// E.g. { "a", "Aa" }.ContainsAnyIgnoreCase("aa", "b", "c") = True
    /// </summary>
    public static bool ContainsAnyIgnoreCase(this string[] input, params string[] searchStrings)
    {
      // An empty search list gives false.
      return searchStrings.Any(s => input.Contains(s, StringComparer.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Convert a value in an IDataReader to a different type.
    /// Converting a NULL value to boolean throws an exception - solved by adding default value (in this case false).
    /// Converting an int value to a nullable boolean throws an exception - solved by converting int to boolean then
    /// converting boolean value to nullable boolean (now works).
    /// </summary>
    /// <typeparam name="T">Type to convert the data reader value to.</typeparam>
    /// <param name="reader">IDataReader object.</param>
    /// <param name="columnName">Name of the column to convert.</param>
    /// <param name="default">Specific default value to return if the column is NULL.</param>
    public static T ValueAs<T>(this IDataReader reader, string columnName, T @default = default(T))
    {
      var val = reader[columnName];
      if (val == DBNull.Value)
      {
        return @default;
      }
      // Only a boxed Int32 is mapped to a flag, and only exactly 1 gives true, so 0, 2 or -1 all
      // read as false. Other integer widths such as Int64 pass through unchanged.
      if (val as Int32? != null)
      {
        if (typeof(T) == typeof(bool) || typeof(T) == typeof(bool?))
        {
          val = (Int32)val == 1;
        }
      }
      // An unboxing cast needs the exact stored type, so a mismatch such as a decimal column read
      // as int throws InvalidCastException.
      return (T)val;
    }
  }
}

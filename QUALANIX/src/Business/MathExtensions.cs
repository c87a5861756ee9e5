using System;

namespace QUALANIX.Business
{
    internal static class MathExtensions
    {
        /// <summary>
        /// Restricts a value to be within a specified range.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="val">The value to clamp.</param>
        /// <param name="min">The minimum allowable value.</param>
        /// <param name="max">The maximum allowable value.</param>
        /// <returns>The clamped value.</returns>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // Relies on CompareTo, so val must not be null for reference types. If min is greater
            // than max, values below min return min.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }
}

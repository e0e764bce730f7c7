using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// The helpers of TORLAFEN.Tools under the name that files importing TORLAFEN.API.Bases see
    /// (this class hides TORLAFEN.Tools there). Plain static methods (no extensions), so they never
    /// compete with the TORLAFEN.Tools extension methods.
    /// </summary>
    [ComVisible(false)]
    public static class Tools
    {
        /// <summary>The string cut to at most maxLength characters; null stays null.</summary>
        public static string StrLimit(string value, int maxLength) => global::TORLAFEN.Tools.StrLimit(value, maxLength);

        public static bool EqualDouble(double a, double b) => global::TORLAFEN.Tools.EqualDouble(a, b);

        public static bool EqualDouble(double a, double b, double epsilon) => global::TORLAFEN.Tools.EqualDouble(a, b, epsilon);

        /// <summary>Null for a zero (or NaN) value, so a missing price is not taken as 0.</summary>
        public static double? NullifyZero(double value)
        {
            return double.IsNaN(value) ? null : global::TORLAFEN.Tools.NullifyZero(value);
        }

        /// <summary>True when any item matches; a null sequence has none.</summary>
        public static bool Any<T>(IEnumerable<T> items, Predicate<T> predicate)
        {
            return items != null && global::TORLAFEN.Tools.Any(items, item => predicate(item));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLAFEN.API.Bases
{
    /// <summary>
    /// Small helpers for files that import TORLAFEN.API.Bases inside their namespace, where this
    /// class hides TORLAFEN.Tools. Plain static methods (no extensions), so they never compete
    /// with the TORLAFEN.Tools extension methods.
    /// </summary>
    [ComVisible(false)]
    public static class Tools
    {
        /// <summary>Default tolerance of <see cref="EqualDouble(double,double)"/>.</summary>
        public const double DefaultEpsilon = 1e-9;

        /// <summary>The string cut to at most maxLength characters; null stays null.</summary>
        public static string StrLimit(string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        public static bool EqualDouble(double a, double b)
        {
            return EqualDouble(a, b, DefaultEpsilon);
        }

        public static bool EqualDouble(double a, double b, double epsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>Null for a zero (or NaN) value, so a missing price is not taken as 0.</summary>
        public static double? NullifyZero(double value)
        {
            return double.IsNaN(value) || EqualDouble(value, 0) ? (double?)null : value;
        }

        /// <summary>True when any item matches; a null sequence has none.</summary>
        public static bool Any<T>(IEnumerable<T> items, Predicate<T> predicate)
        {
            if (items == null)
                return false;
            foreach (var item in items)
                if (predicate(item))
                    return true;
            return false;
        }
    }
}

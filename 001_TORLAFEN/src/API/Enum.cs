/*
 * Typed wrappers over System.Enum listing and parsing for enum type T, so callers get T back
 * without a cast; TryParse reports failure instead of throwing.
 */
using System;
using System.Linq;
#pragma warning disable 1591
namespace TORLAFEN.API {
    internal static class Enum<T> {
        public static T[] GetValues() {
            return (T[])Enum.GetValues(typeof(T));
        }
        public static T Parse(string val) {
            return (T)Enum.Parse(typeof(T), val);
        }
        /// <summary>
        /// Accepts only text that matches a declared name after trimming, so a numeric string such
        /// as "3" or a comma list of flags returns false; null also returns false, with result set
        /// to default.
        /// </summary>
        public static bool TryParse(string val, bool ignoreCase, out T result) {
            if (val != null && Enum.GetNames(typeof(T)).Any(n => string.Equals(n, val.Trim(), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))) {
                result = (T)Enum.Parse(typeof(T), val, ignoreCase);
                return true;
            }
            result = default(T);
            return false;
        }
        public static T ParseNoCase(string val) {
            return (T)Enum.Parse(typeof(T), val, true);
        }
    }
}

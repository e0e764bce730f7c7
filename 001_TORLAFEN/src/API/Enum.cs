using System;
#pragma warning disable 1591
namespace TORLAFEN.API {
    internal static class Enum<T> {
        public static T[] GetValues() {
            return (T[])Enum.GetValues(typeof(T));
        }
        public static T Parse(string val) {
            return (T)Enum.Parse(typeof(T), val);
        }
        public static T ParseNoCase(string val) {
            return (T)Enum.Parse(typeof(T), val, true);
        }
    }
}

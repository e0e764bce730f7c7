namespace TORLAFEN.API
{
    /// <summary>
    /// Hash codes of several values at once.
    /// </summary>
    internal static class HashCode
    {
        /// <summary>
        /// Combines the hash codes of the values in their order. With unsetAsDefault a null or an
        /// empty string hashes as 0, as the default of a number, enum or bool does, for types whose
        /// Equals takes an unset value for its default; without it a null hashes apart from them.
        /// </summary>
        public static int Generate(bool unsetAsDefault, params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (var value in values)
                {
                    int code;
                    if (value == null)
                        code = unsetAsDefault ? 0 : -1;
                    else if (unsetAsDefault && value as string == "")
                        code = 0;
                    else
                        code = value.GetHashCode();
                    hash = hash * 31 + code;
                }
                return hash;
            }
        }
    }
}

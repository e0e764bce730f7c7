using System;

namespace TORLAFEN.API
{
    public delegate TR MyFunc<TR>();

    public delegate TR MyFunc<T, TR>(T arg);

    internal static class Debug
    {
        /// <summary>
        /// Throws when condition is false; value names what was checked.
        /// </summary>
        public static void Assert(object value, bool condition)
        {
            if (!condition)
                throw new InvalidOperationException(string.Format("Assertion failed ({0})", value ?? "null"));
        }
    }

    /// <summary>
    /// The kinds of instrument an IMultiAssetAccountOrBlock holds an account or block for.
    /// </summary>
    public enum AssetClass
    {
        Futures,
        Options,
        Equities,
        Forex
    }

    /// <summary>
    /// When an option position's open profit and loss uses the theoretical price: never, only
    /// outside the session (Field), or always.
    /// </summary>
    public enum OptionsPLCalculationMode
    {
        Never,
        Field,
        Always
    }

    public enum PostAllocationState
    {
        NotRequired,
        Incomplete,
        Complete
    }
}

namespace TORLAFEN.API.Bases
{
    public interface IKeyed<T>
    {
        T Key { get; }
    }

    public interface INamed
    {
        string Name { get; }
    }
}

namespace TORLAFEN.API.Remoting
{
    public delegate void SimpleDelegate();
}

namespace TORLAFEN.API.Objects
{
    public static class ContractConstants
    {
        /// <summary>
        /// Where bar intervals start: at the session start or at midnight.
        /// </summary>
        public enum IntervalAlignCase
        {
            SessionStart,
            Midnight
        }
    }
}

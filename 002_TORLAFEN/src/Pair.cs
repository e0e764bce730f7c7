namespace TORLAFEN
{
	/// <summary>
	/// Two values carried together, e.g. a group key (Left) and its items (Right).
	/// </summary>
	public class Pair<T, U>
	{
		public readonly T Left;
		public readonly U Right;

		public Pair(T left, U right)
		{
			Left = left;
			Right = right;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", Left, Right);
		}
	}

	/// <summary>
	/// One-argument function, the type TradingActivity passes its comparer factory as.
	/// </summary>
	public delegate TR Func<T, TR>(T arg);
}

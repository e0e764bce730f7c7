using System.Collections.Generic;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// A check that a price request must pass before it is sent.
	/// </summary>
	public interface IPriceRestraint
	{
		/// <summary>
		/// Identifies the restraint in a keyed set; a restraint with the same key replaces it.
		/// </summary>
		string Key { get; }

		bool Validate(TORLAFEN.Protocol.PriceRequest item);

		/// <summary>
		/// Wire form of the restraint, or null for a built-in restraint that has none.
		/// </summary>
		PriceRestraintRec ToRecord();
	}

	public abstract class PriceRestraint : IPriceRestraint
	{
		public abstract string Key { get; }

		public abstract bool Validate(TORLAFEN.Protocol.PriceRequest item);

		public virtual PriceRestraintRec ToRecord()
		{
			return null;
		}

		public override string ToString()
		{
			return Key;
		}
	}

	/// <summary>
	/// Kind of a typed price restraint (see TypedPriceRestraint).
	/// </summary>
	public enum RestraintType
	{
		/// <summary>Requested range must touch the last Value days.</summary>
		Days = 0,
		/// <summary>Interval may not exceed Value.</summary>
		BackprocessItems = 1,
		/// <summary>Always passes.</summary>
		Amount = 2,
	}

	/// <summary>
	/// Wire record of a typed price restraint, as sent by the server at logon.
	/// </summary>
	public class PriceRestraintRec
	{
		[Tag(1)]
		public RestraintType Type;

		[Tag(2)]
		public GroupType ApplicableType;

		[Tag(3)]
		public int Value;
	}

	/// <summary>
	/// Set of restraints keyed by <see cref="IPriceRestraint.Key"/>, stored in a dictionary of type
	/// T. The built-in date checks (StartEndRestraint, StartInFutureRestraint) are always present;
	/// the typed ones come from the server through <see cref="Register"/>.
	/// </summary>
	public class PriceRestraints<T> where T : IDictionary<string, IPriceRestraint>, new()
	{
		private readonly object _sync = new object();
		private T _items = new T();

		public PriceRestraints()
		{
			Register(null);
		}

		/// <summary>
		/// Replaces the typed restraints with those of the records; null stands for none.
		/// </summary>
		public void Register(IEnumerable<PriceRestraintRec> records)
		{
			var items = new T();
			Add(items, new StartEndRestraint());
			Add(items, new StartInFutureRestraint());
			if (records != null)
				foreach (var rec in records)
					if (rec != null)
						Add(items, TypedPriceRestraint.Create(rec));
			lock (_sync)
				_items = items;
		}

		private static void Add(T items, IPriceRestraint restraint)
		{
			items[restraint.Key] = restraint;
		}

		/// <summary>
		/// True when every restraint accepts the request.
		/// </summary>
		public bool Validate(TORLAFEN.Protocol.PriceRequest item)
		{
			List<IPriceRestraint> restraints;
			lock (_sync)
				restraints = new List<IPriceRestraint>(_items.Values);
			foreach (var restraint in restraints)
				if (!restraint.Validate(item))
					return false;
			return true;
		}
	}
}

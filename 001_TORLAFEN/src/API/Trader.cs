using TORLAFEN.API.Bases;
using Data = TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>Exposes trader information.</summary>
	public class Trader : NamedObject
	{
		private readonly AccountList _accounts = new AccountList();
		private readonly OrderList _orders = new OrderList();

		/// <summary>
		/// Accounts and orders start empty; Core fills them as traders and orders load.
		/// </summary>
		internal Trader(Data.Trader trader, TraderCategory cat)
			: base((trader as Data.IDEntity).ID, trader.Name)
		{
			Category = cat;

			Properties = new PropertyList();

			// Null property lists are tolerated; duplicate names go to PropertyList.Add unchecked.
			foreach (Data.UserProperty prop in Tools.NotNull(trader.Props))
				Properties.Add(prop.Name, prop.Value);
		}

		/// <summary>Trader details.</summary>
		public AccountList Accounts { get { return _accounts; } }

		/// <summary>Trader's last orders' states.</summary>
		public OrderList Orders { get { return _orders; } }

		/// <summary>Trader category.</summary>
		public TraderCategory Category { get; private set; }

		/// <summary>Info string.</summary>
		public PropertyList Properties { get; private set; }

		/// <summary>
		/// Only the name and category change; properties are kept from construction.
		/// </summary>
		internal void Update(string name, TraderCategory cat)
		{
			Name = name;
			Category = cat;
		}
	}

	/// <summary>Provides access to API traders' list</summary>
	public class TraderList : NamedList<Trader>
	{
	}
}

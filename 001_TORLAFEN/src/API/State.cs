using System;
using Data = TORLAFEN.Data;

namespace TORLAFEN.API
{
	/// <summary>Exposes a single order state.</summary>
	public class State : OrderChild
	{
		private readonly string _comments;
		private readonly Data.OrderState _orderState;

		internal const int UndefinedID = 0;

		/// <summary>
		/// A locally created state has no server ID yet and is stamped with the current UTC time.
		/// </summary>
		internal State(Data.OrderState NewOrderState, Order order)
			: base(UndefinedID, order)
		{
			_orderState = NewOrderState;

			Timestamp = DateTime.UtcNow;
		}

		internal State(Data.State state, Order order)
			: base((state as Data.IDEntity).ID, order)
		{
			_orderState = state.NewState;
			Timestamp = state.Timestamp;
			// Null comments become empty, so Comments never returns null for a server state.
			_comments = state.Comments ?? string.Empty;
		}

		/// <summary>State.</summary>
		public Data.OrderState OrderState { get { return _orderState; } }

		/// <summary>Timestamp of the transition into the state.</summary>
		public DateTime Timestamp { get; internal set; }

		/// <summary>State comments.</summary>
		public string Comments { get { return _comments; } }

		public override string ToString()
		{
			// The comment is appended after a space only when it is non-empty.
			return _orderState + (!string.IsNullOrEmpty(_comments) ? " " + _comments : "");
		}
	}

	/// <summary>Exposes the complete list of states one order or OCO traveled through.</summary>
	public class StateList : Bases.IDList<State>
	{
		/// <summary>Current order state.</summary>
		public State Current { get { return Last; } }
	}
}

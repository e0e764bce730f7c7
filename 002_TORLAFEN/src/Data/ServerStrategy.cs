using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Запись стратегии, исполняемой на сервере.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ServerStrategy : IDEntity
	{
		/// <summary>
		/// Тип стратегии (см. ServerStrategyInfo.Type).
		/// </summary>
		[Tag(2)]
		public string Type;

		[Tag(3)]
		public ServerStrategyState State;
	}

	/// <summary>
	/// Record that belongs to a server strategy; derived classes tag their own fields from 11 on.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class ServerStrategyChild : IDEntity
	{
		[Tag(2)]
		public int StrategyID;
	}

	/// <summary>
	/// Links an order to a server strategy.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ServerStrategyLink : ServerStrategyChild
	{
		[Tag(11)]
		public int OrderID;

		/// <summary>
		/// The order is the root order of the strategy.
		/// </summary>
		[Tag(12)]
		public bool RootOrder;

		/// <summary>
		/// The link is internal to the server and is not shown to the client.
		/// </summary>
		[Tag(13)]
		public bool Invisible;
	}

	/// <summary>
	/// Declaration of a strategy type the server offers.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ServerStrategyInfo
	{
		[Tag(1)]
		public string Type;

		[Tag(2)]
		public string Description;

		[Tag(3)]
		public List<ServerStrategyParamInfo> Params;
	}

	/// <summary>
	/// Тип конфигурационного параметра стратегии.
	/// </summary>
	public enum ServerStrategyParamType
	{
		Integer = 1,
		Int = Integer,
		Long = 2,
		Double = 3,
		Bool = 4,
		String = 5,
		DateTime = 6,
		Enum = 7,
		/// <summary>
		/// Parameter that holds sub-parameters (ServerStrategyParam.Children).
		/// </summary>
		Container = 8,
		PARAMS = Container,
	}

	/// <summary>
	/// Strategy life cycle; the number orders the states, so a state below R100_Starting is not
	/// yet confirmed by the server.
	/// </summary>
	public enum ServerStrategyState
	{
		R100_Starting = 100,
		R200_Started = 200,
		U300_Stopping = 300,
		D400_Stopped = 400,
		X500_Error = 500,
	}

	/// <summary>
	/// Why a server strategy stopped.
	/// </summary>
	public enum ServerStrategyStopReason
	{
		None = 0,
		/// <summary>Stopped on the user's request.</summary>
		UserRequest,
		/// <summary>The strategy finished its work.</summary>
		Completed,
		/// <summary>The root order was filled, cancelled or rejected.</summary>
		RootOrderDone,
		/// <summary>The strategy failed (state X500_Error); see the stop comments.</summary>
		Error,
	}
}

/*
 * Message types the server sends to the API client, every one derived from ServerResponse and so
 * from ObjectBase, whose ToString prints their public fields. OrderResponse subclasses name the
 * order they concern through RelatedOrderID, while PriceRelatedResponse groups market data
 * replies. DOMResponse and TickResponse also carry their own binary Read and Write through
 * IObjectSerializable, and each pair must stay mirror images: a field added to one side must be
 * added to the other in the same position.
 */
using System;
using System.Collections;

namespace TORLAFEN.Data
{
	public abstract class ServerResponse : ObjectBase
	{
	}

	/// <summary>
	///  API client receives this server response after logging in successfully
	/// </summary>
	public class InitializationResponse : ServerResponse
	{
		/// <summary>
		/// Untyped lists; ObjectBase.ToString shows each only as List[n] with its count, because
		/// ArrayList is an ICollection.
		/// </summary>
		public ArrayList Exchanges;
		public ArrayList Currencies;
		public ArrayList Accounts;
		public ArrayList ContractGroups;
		public ArrayList BaseContracts;
		public ArrayList Contracts;
		public ArrayList Commissions;
		public ArrayList Orders;
		public ArrayList Fills;
		public ArrayList States;
		public ArrayList Versions;
		public ArrayList Commands;
		public ArrayList Positions;
		public ArrayList PrevPositions;
		public ArrayList CashHistory;
		public ArrayList Relations;
		public ArrayList Channels;
		public ArrayList Traders;
		public ArrayList PitGroups;
		public ArrayList UserCategories;
		public ArrayList ClearingHouses;
		public ArrayList UserProperties;
		public ArrayList NewsMessages;
		public ArrayList ChatMessages;
		public ArrayList CustomData;
    public TraderSpreads Spreads;
	}

	/// <summary>
	///  API client receives this server response after being rejected to log in
	/// </summary>
	class LogonFailedResponse : ServerResponse
	{
		/// <summary>
		///  Login failure reason
		/// </summary>
		public FailReason Reason;

		public LogonFailedResponse(FailReason Reason)
		{
			this.Reason = Reason;
		}

		/// <summary>
		/// Private, so code outside the class cannot create this response without a reason.
		/// </summary>
		private LogonFailedResponse()
		{
		}
	}

	class MessageResponse : ServerResponse
	{
		public const int SystemID = -1;

		public int UserID;
		public string Message;
		public DateTime Timestamp;
		/// <summary>
		/// Starts true unless a sender clears it.
		/// </summary>
		public bool Incoming = true;
	}

	class NewsResponse : ServerResponse
	{
		public string Channel;
		public string Message;
		public DateTime Timestamp;
	}

	class ErrorResponse : ServerResponse
	{
		public int UserID;
		public string Message;
		public ErrorResponse( int userid, string message )
		{
			UserID = userid;
			Message = message;
		}
	}

	class UserStatusResponse : ServerResponse
	{
		public int UserID;
		public bool Online;
	}

	class RelationsUpdate : ServerResponse
	{
		public ArrayList Relations;
	}

	class TradersUpdate : ServerResponse
	{
		public ArrayList Traders;
	}

	class PitGroupsUpdate : ServerResponse
	{
		public ArrayList PitGroups;
	}

	class MarginResponse : ServerResponse
	{
		public Margin Margin;

		public MarginResponse(Margin Margin)
		{
			this.Margin = Margin;
		}
	}

	public class ContractsResponse : ServerResponse
	{
		public int BaseContractID;
		/// <summary>
		/// Starts as an empty list, so a reply with no contracts still has a non-null Contracts.
		/// </summary>
		public ArrayList Contracts = new ArrayList();
	}

	class UDPPing : ServerResponse
	{
	}

	class ClientAuthCheckResponse : ServerResponse
	{
		public string User;
		public int ClientId;
		public bool IsActive;
	}

	public abstract class OrderResponse : ServerResponse
	{
		/// <summary>
		/// Most subclasses read this off their payload object, so it throws NullReferenceException
		/// when that payload is null; OrderConfirmedResponse and CommandConfirmedResponse return 0.
		/// </summary>
		public abstract int RelatedOrderID { get; }
	}

	class OrderCreatedResponse : OrderResponse
	{
		public Order NewOrder;
		public OrderCreatedResponse(Order order)
		{
			NewOrder = order;
		}
		public override int RelatedOrderID
		{
			get { return NewOrder.ID; }
		}
	}

  /// <summary>
  ///  Server response indicating the server details on the order placed
  ///  by the customer  
  /// </summary>
  public class OrderConfirmedResponse : OrderResponse
	{
		public int NewOrderID;
		public int OldOrderID;
		public int SentStateID;
		public DateTime Timestamp;

		/// <summary>
		/// Fixed at 0; the order IDs this reply concerns travel in NewOrderID and OldOrderID.
		/// </summary>
		override public int RelatedOrderID
		{
			get { return 0; }
		}
	}

	class OrderExtendedDataResponse : OrderResponse
	{
		public OrderExtendedData ExtData;
		public OrderExtendedDataResponse(OrderExtendedData extData)
		{
			ExtData = extData;
		}
		public override int RelatedOrderID
		{
			get { return ExtData.OrderID; }
		}
	}

	class FillExtendedDataResponse : OrderResponse
	{
    public FillExtendedData ExtData;
    public FillExtendedDataResponse(FillExtendedData extData)
		{
			ExtData = extData;
		}
		public override int RelatedOrderID
		{
			get { return ExtData.OrderID; }
		}
	}

	public abstract class CommandResponse : OrderResponse
	{
	}

	public class CommandConfirmedResponse : CommandResponse
	{
		public int OrderID;
		public int LocalCommandID;
		public int CommandID;
		public DateTime Timestamp;
		/// <summary>
		/// The ID passed as OldID goes to LocalCommandID and cmd.ID to CommandID, so both
		/// identifiers of the command arrive together with its order and time.
		/// </summary>
		public CommandConfirmedResponse(OrderCommand cmd, int OldID)
		{
			OrderID = cmd.OrderID;
			LocalCommandID = OldID;
			CommandID = cmd.ID;
			Timestamp = cmd.Timestamp;
		}
		override public int RelatedOrderID
		{
			get { return 0; }
		}
	}

	public class CommandStateResponse : CommandResponse
	{
		public OrderCommand Command;
		public CommandStateResponse(OrderCommand command)
		{
			Command = command;
		}
		public override int RelatedOrderID
		{
			get { return Command.OrderID; }
		}
	}

	public class OrderVersionResponse : OrderResponse
	{
		public OrderVersion Version;
		public OrderVersionResponse( OrderVersion version )
		{
			Version = version;
		}
		public override int RelatedOrderID
		{
			get { return Version.OrderID; }
		}
	}

	class OrderStateResponse : OrderResponse
	{
		public State NewState;
		public OrderStateResponse(State newState)
		{
			NewState = newState;
		}
		public override int RelatedOrderID
		{
			get { return NewState.OrderID; }
		}
	}

	class AllocationBlockResponse : OrderResponse
	{
    public AllocationBlock AllocationBlock;

    public AllocationBlockResponse(AllocationBlock AllocationBlock)
		{
      this.AllocationBlock = AllocationBlock;
		}

		public override int RelatedOrderID
		{
			get { return AllocationBlock.OrderID; }
		}
	}

	class OrderSpreadFillResponse : OrderResponse
	{
		public SpreadFill NewFill;
		public OrderSpreadFillResponse(SpreadFill newFill)
		{
			NewFill = newFill;
		}
		public override int RelatedOrderID
		{
			get { return NewFill.OrderID; }
		}
	}

	public class OrderFillResponse : OrderResponse
	{
		public Fill NewFill;
		public OrderFillResponse( Fill newFill )
		{
			NewFill = newFill;
		}
		public override int RelatedOrderID
		{
			get { return NewFill.OrderID; }
		}
	}

	public abstract class PriceRelatedResponse : ServerResponse
	{
	}

	/// <summary>
	///  Delayed or Realtime Price Change Report from server
	/// </summary>
  public class PriceResponse : PriceRelatedResponse
	{
		public Price Price;
		public bool Hidden;
		public PriceResponse(Price price, bool hidden)
		{
			this.Price = price;
			Hidden = hidden;
		}
	}

	/// <summary>
	///  Depth of Market Response from server
	/// </summary>
	public class DOMResponse : PriceRelatedResponse, IObjectSerializable
	{
		/// <summary>
		/// Largest level count one length byte can hold; Write drops levels past it.
		/// </summary>
		private const byte MaxLevels = 255;
	
    /// <summary>
    /// Contract ID for DOM request
    /// </summary>
    public int ContractID;
		/// <summary>
    /// Depth of Market bid size at bid price
    /// </summary>
    public uint[] BidSizes;
    /// <summary>
    /// Depth of Market ask size at ask price
    /// </summary>
		public uint[] AskSizes;
    /// <summary>
    /// Depth of Market bid prices with the corresponding sizes in <see cref="BidSizes"/>
    /// </summary>
    public float[] BidLevels;
    /// <summary>
    /// Depth of Market ask prices with the corresponding sizes in <see cref="AskSizes"/>
    /// </summary>
    public float[] AskLevels;

		/// <summary>
		/// Reads a length byte, then that many price and size pairs for bids, then the same for
		/// asks, in the order Write emits them; a zero byte yields empty arrays.
		/// </summary>
		public void Read(System.IO.BinaryReader r)
		{
      ContractID = r.ReadInt32();

			byte len = r.ReadByte();
			BidLevels = new float[len];
			BidSizes = new uint[len];
			for (int i = 0; i < len; i++)
			{
				BidLevels[i] = r.ReadSingle();
				BidSizes[i] = r.ReadUInt32();
			}

			len = r.ReadByte();
			AskSizes = new uint[len];
			AskLevels = new float[len];
			for (int i = 0; i < len; i++)
			{
				AskLevels[i] = r.ReadSingle();
				AskSizes[i] = r.ReadUInt32();
			}
		}

		public void Write(System.IO.BinaryWriter w)
		{
			w.Write(ContractID);

			// The count comes from BidSizes while BidLevels is indexed alike, so BidLevels must be
			// at least as long; with 300 bids only the first 255 pairs are written.
			byte cnt = (byte)Math.Min(BidSizes.Length, MaxLevels);
			w.Write(cnt);
			for( int i = 0; i < cnt; i++ )
			{
				w.Write( BidLevels[i] );
				w.Write( BidSizes[i] );
			}

			// Same rule for asks: AskLevels must be at least as long as AskSizes.
			cnt = (byte)Math.Min(AskSizes.Length, MaxLevels);
			w.Write( cnt );
			for( int i = 0; i < cnt; i++ )
			{
				w.Write( AskLevels[i] );
				w.Write( AskSizes[i] );
			}
		}
	}

  /// <summary>
  ///  Position change report from server
  /// </summary>
  public class PositionResponse : ServerResponse
	{
    public Position Position;

		public PositionResponse(Position pos)
		{
			this.Position = pos;
		}
	}

	public class CashResponse : ServerResponse
	{
		public Cash Cash;

		public CashResponse(Cash cash)
		{
			this.Cash = cash;
		}
	}


	/// <summary>
	///  Tick-By-Tick Response.
	/// </summary>
	public class TickResponse : PriceRelatedResponse, IObjectSerializable
	{
		public int SubscriptionID;

		public DateTime[] Timestamps;
		public float[] Prices;
		public ushort[] Quantities;
		public byte[] Types;

		/// <summary>
		/// Reads SubscriptionID, then four arrays, each an Int32 count followed by its items;
		/// timestamps are rebuilt from raw ticks.
		/// </summary>
		public void Read(System.IO.BinaryReader r)
		{
			SubscriptionID = r.ReadInt32();

			Timestamps = ReadArray<DateTime>( r.ReadInt32, ReadDateTime(r) );
			Prices = ReadArray<float>( r.ReadInt32, r.ReadSingle );
			Quantities= ReadArray<ushort>( r.ReadInt32, r.ReadUInt16 );
			Types= ReadArray<byte>( r.ReadInt32, r.ReadByte  );
		}

		/// <summary>
		/// Writes in the same order Read consumes; every array must be non-null, and w.Write binds
		/// to the overload for each element type, with Write(int) for the counts.
		/// </summary>
		public void Write(System.IO.BinaryWriter w)
		{
			w.Write(SubscriptionID);
      WriteArray(Timestamps, w.Write, WriteDateTime(w));
      WriteArray(Prices, w.Write, w.Write);
      WriteArray(Quantities, w.Write, w.Write);
      WriteArray(Types, w.Write, w.Write);
		}
	}
	
	public class SingleTickResponse : PriceRelatedResponse
	{
		public int SubscriptionID;
		public DateTime Timestamp;
		public float Price;
		public ushort Volume;
	}

	public class HistoryResponse : PriceRelatedResponse
	{
		public int SubscriptionID;
		public Bar[] Bars;
	}

	/// <summary>
	///  Historical Bar Data Response.
	/// </summary>
	public class BarResponse : PriceRelatedResponse
	{
		public int SubscriptionID;
		public Bar[] Bars;
	}

	public class HistogramResponse : PriceRelatedResponse
	{
		public int SubscriptionID;
		public Histogram Histogram;
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;
using TORLAFEN.Data;
using TORLAFEN.Protocol.ContractMessage;

namespace TORLAFEN.Protocol {
	/// <summary>
	/// Root message from client to server. One optional field per kind of request; a request
	/// normally carries only one of them.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ClientRequest {
		[Tag(1)]
		public AuthResponse AuthResponse;
		[Tag(2)]
		public LogonRequest Logon;
		/// <summary>
		/// Application identity of the sender; Core fills it in before writing when empty.
		/// </summary>
		[Tag(3)]
		public string UUID;
		[Tag(4)]
		public PriceRequest Price;
		[Tag(5)]
		public VolatilityRequest Volatility;
		[Tag(6)]
		public OrderRequest Order;
		[Tag(7)]
		public MessageRequest Message;
		[Tag(8)]
		public ContractRequest Contracts;
		[Tag(9)]
		public AccountRequest Account;
		[Tag(10)]
		public RiskRequest Risk;
		[Tag(11)]
		public UserAllocationBlockList AllocationBlocks;
		[Tag(12)]
		public LoggedUserSessionCommand LoggedUserSessionCommand;
		[Tag(13)]
		public ServerStrategyMessage.StrategyRequest Strategy;
	}

	/// <summary>
	/// Root message from server to client. One optional field per kind of response.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ClientResponse {
		/// <summary>
		/// First message of every connection: the server's key and the token to answer with.
		/// </summary>
		[Tag(1)]
		public AuthChallenge Challenge;
		[Tag(2)]
		public int? SessionID;
		/// <summary>
		/// Login result and, on success, the initial snapshot.
		/// </summary>
		[Tag(3)]
		public APIData InitializationResponse;
		[Tag(4)]
		public OrderRequest Order;
		[Tag(5)]
		public AccountRequest Account;
		[Tag(6)]
		public PriceResponse Price;
		[Tag(7)]
		public MessageRequest Message;
		[Tag(8)]
		public OsmAlgoList OsmAlgoList;
		[Tag(9)]
		public ContractResponse Contracts;
		[Tag(10)]
		public RiskRequest Risk;
		[Tag(11)]
		public List<Trader> Traders;
		[Tag(12)]
		public UserStatus UserStatus;
		[Tag(13)]
		public List<UserStatus> Relations;
		[Tag(14)]
		public List<PitGroup> PitGroups;
		[Tag(15)]
		public Error Error;
		[Tag(16)]
		public UserAllocationBlockList AllocationBlocks;
		[Tag(17)]
		public List<LoggedUserSession> LoggedUserClients;
		[Tag(18)]
		public ServerStrategyMessage.StrategyResponse Strategy;
		[Tag(19)]
		public UpdateContinuousContractRuleResponse UpdateContinuousContractRule;
		[Tag(20)]
		public VolatilityResponse Volatility;
	}

	/// <summary>
	/// Tells the client to drop the session and connect again; Core reconnects when it sees one.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	[SubtypeTag(1)]
	public class InitiateReconnect : ClientResponse {
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AuthChallenge {
		[Tag(1)]
		public string ServerVersion;
		/// <summary>
		/// Modulus and exponent of the server's RSA public key.
		/// </summary>
		[Tag(2)]
		public byte[] PublicKeyM;
		[Tag(3)]
		public byte[] PublicKeyE;
		[Tag(4)]
		public DateTime Timestamp;
		[Tag(5)]
		public int Token;
	}

	/// <summary>
	/// The session key (EncryptedKey + IV) on the order stream, or the logon encrypted to the
	/// server key on the price stream: in EncryptedKey when it fits one RSA block, otherwise in
	/// EncryptedChunks.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class AuthResponse {
		[Tag(1)]
		public byte[] EncryptedKey;
		[Tag(2)]
		public byte[] IV;
		[Tag(3)]
		public List<byte[]> EncryptedChunks;
	}

	[Flags]
	public enum APIFeatures {
		None = 0,
		VolAdjustedBackAdjustedContinuousContract = 1,
		GFT = 2,
		ContingentsType = 4,
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class LogonRequest {
		[Tag(1)]
		public string UserName;
		[Tag(2)]
		public string Password;
		[Tag(3)]
		public string ClientVersion;
		[Tag(4)]
		public string APIVersion;
		[Tag(5)]
		public string FrameworkVersion;
		[Tag(6)]
		public int BrandId;
		[Tag(7)]
		public string OSVersion;
		[Tag(8)]
		public string MachineId;
		[Tag(9)]
		public string UUID;
		[Tag(10)]
		public APIFeatures Features;
		/// <summary>
		/// Session to restore; 0 asks for a new session.
		/// </summary>
		[Tag(11)]
		public int SessionID;
		/// <summary>
		/// Timestamp and Token echo the server's AuthChallenge.
		/// </summary>
		[Tag(12)]
		public DateTime Timestamp;
		[Tag(13)]
		public int Token;
		[Tag(14)]
		public string PluginsInfo;
		/// <summary>
		/// Logs out another session of the same user instead of failing the login.
		/// </summary>
		[Tag(15)]
		public bool KickExisting;
	}

	/// <summary>
	/// The login result and the snapshot the client starts from (Core.LoadClient). After a
	/// restored session (RestoredSessionID set) only the contract lists are applied.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class APIData {
		[Tag(1)]
		public FailReason LoginStatus;
		[Tag(2)]
		public int? RestoredSessionID;
		[Tag(3)]
		public DateTime ExpirationPasswordDate;
		[Tag(4)]
		public List<LoggedUserSession> LoggedUserClients;
		[Tag(5)]
		public List<PriceRestraintRec> PriceRestraints;
		[Tag(6)]
		public List<Exchange> Exchanges;
		[Tag(7)]
		public List<Currency> Currencies;
		[Tag(8)]
		public List<CurrencyRate> CurrencyRates;
		[Tag(9)]
		public List<InterestRate> InterestRates;
		[Tag(10)]
		public List<ClearingHouse> ClearingHouses;
		[Tag(11)]
		public List<Account> Accounts;
		[Tag(12)]
		public List<Category> UserCategories;
		[Tag(13)]
		public List<Trader> Traders;
		[Tag(14)]
		public List<PitGroup> PitGroups;
		[Tag(15)]
		public List<Route> Routes;
		[Tag(16)]
		public List<ContractGroup> ContractGroups;
		[Tag(17)]
		public List<BaseContract> BaseContracts;
		[Tag(18)]
		public List<Contract> Contracts;
		[Tag(19)]
		public List<CommissionRecord> Commissions;
		[Tag(20)]
		public List<Order> Orders;
		[Tag(21)]
		public List<OrderLink> OrderLinks;
		[Tag(22)]
		public List<OCOOrderLink> OCOOrderLinks;
		[Tag(23)]
		public List<OrderCommand> Commands;
		[Tag(24)]
		public List<OrderVersion> Versions;
		[Tag(25)]
		public List<State> States;
		[Tag(26)]
		public List<Margin> Margins;
		[Tag(27)]
		public List<Position> Positions;
		[Tag(28)]
		public List<Balance> CashHistory;
		[Tag(29)]
		public List<PortfolioMargin> PortfolioMargins;
		[Tag(30)]
		public List<Position> PrevPositions;
		[Tag(31)]
		public List<CompoundPositionGroup> CompoundPositionGroups;
		[Tag(32)]
		public List<Fill> Fills;
		[Tag(33)]
		public List<AllocationBlock> AllocBlocks;
		[Tag(34)]
		public List<OrderExtendedData> OrderExtData;
		[Tag(35)]
		public List<FillExtendedData> FillExtData;
		[Tag(36)]
		public List<PostAllocationInstructions> PostAllocationInstructions;
		[Tag(37)]
		public List<UserStatus> Relations;
		[Tag(38)]
		public List<Channel> ReadChannels;
		[Tag(39)]
		public List<Channel> WriteChannels;
		[Tag(40)]
		public List<UserProperty> UserProperties;
		[Tag(41)]
		public List<NewsMessage> NewsMessages;
		[Tag(42)]
		public List<ChatMessage> ChatMessages;
		[Tag(43)]
		public RiskRequest RiskLimits;
		[Tag(44)]
		public UserAllocationBlockList AllocationBlocks;
		[Tag(45)]
		public List<ContinuousContractRule> UserContinuousContractRules;
		[Tag(46)]
		public List<DataFeedEntitlement> DataFeedEntitlements;
		[Tag(47)]
		public List<ServerStrategyInfo> ServerStrategyInfoList;
		[Tag(48)]
		public List<ServerStrategyParams> ServerStrategyParamsList;
		[Tag(49)]
		public List<ServerStrategy> ServerStrategies;
		[Tag(50)]
		public List<ServerStrategyLink> ServerStrategyLinks;
	}

	/// <summary>
	/// Chat, news and dashboard traffic; one of the fields is set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class MessageRequest {
		[Tag(1)]
		public ChatMessage ChatMessage;
		[Tag(2)]
		public NewsMessage NewsMessage;
		[Tag(3)]
		public Dashboard Dashboard;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class Error {
		/// <summary>
		/// The trader the error concerns.
		/// </summary>
		[Tag(1)]
		public int UserID;
		[Tag(2)]
		public string Message;
	}

	/// <summary>
	/// The OSM algorithm list, serialized as OsmAlgoInfoList XML.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OsmAlgoList {
		[Tag(1)]
		public string XmlString;
	}

	public enum LoggedUserSessionCommandType {
		Disconnect,
	}

	/// <summary>
	/// Acts on another logged-in session of the same user.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class LoggedUserSessionCommand {
		[Tag(1)]
		public LoggedUserSessionCommandType CommandType;
		[Tag(2)]
		public LoggedUserSession LoggedUserSession;
	}

	/// <summary>
	/// Subscribes to (or unsubscribes from) the implied volatility feed of the listed contracts.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class VolatilityRequest {
		[Tag(1)]
		public bool IsSubscribe;
		[Tag(2)]
		public List<int> Contracts;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class VolatilityResponse {
		/// <summary>
		/// True when ContractsVolatility holds every subscribed contract, not only the changed ones.
		/// </summary>
		[Tag(1)]
		public bool IsFullUpdate;
		[Tag(2)]
		public bool IsSubscribed;
		[Tag(3)]
		public List<ContractVolatility> ContractsVolatility;
	}
}

using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;
using TORLAFEN.Data;
using TORLAFEN.Protocol.ContractMessage;

namespace TORLAFEN.Protocol.ContractMessage {
	/// <summary>
	/// Contract requests: the contracts of a base contract (BaseContractID), a symbol lookup,
	/// contract details, a new contract, or a change of a continuous-contract rule.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ContractRequest {
		[Tag(1)]
		public int BaseContractID;
		[Tag(2)]
		public SymbolLookupCriteria SymbolLookup;
		[Tag(3)]
		public InfoRequest Info;
		[Tag(4)]
		public CreateContractRequest CreateContract;
		[Tag(5)]
		public UpdateContinuousContractRuleRequest ContinuousContractRuleRequest;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class InfoRequest {
		[Tag(1)]
		public int ContractID;
		[Tag(2)]
		public InfoRequestType Type;
	}
}

namespace TORLAFEN.Protocol {
	public enum InfoRequestType {
		QuoteDetails,
		IndexComponents,
		ProductCalendar,
	}

	/// <summary>
	/// Answer to a ContractRequest. Contracts with BaseContractID (and BaseContract when the
	/// client may not know it yet) answer a contract-list request.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ContractResponse {
		[Tag(1)]
		public int BaseContractID;
		[Tag(2)]
		public BaseContract BaseContract;
		[Tag(3)]
		public List<Contract> Contracts;
		[Tag(4)]
		public SymbolLookupResponse SymbolLookup;
		[Tag(5)]
		public InfoResponse Info;
		[Tag(6)]
		public CreateContractResponse CreateContract;
	}

	/// <summary>
	/// Echoes the request; the field that matches Request.Type is set.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class InfoResponse {
		[Tag(1)]
		public InfoRequest Request;
		[Tag(2)]
		public QuoteDetails QuoteDetails;
		[Tag(3)]
		public IndexInfo IndexInfo;
		[Tag(4)]
		public ProductCalendarInfo ProductCalendarInfo;
	}

	/// <summary>
	/// Components of an index: contracts the client may not know yet come with their base
	/// contracts; known ones are listed by ID only.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class IndexInfo {
		[Tag(1)]
		public List<BaseContract> BaseContracts;
		[Tag(2)]
		public List<Contract> Contracts;
		[Tag(3)]
		public List<int> ContractIDs;
	}

	/// <summary>
	/// Sets the user's continuous-contract rule of a base contract (Rule.ID is the base
	/// contract ID). RequestID matches the response to the request.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UpdateContinuousContractRuleRequest {
		[Tag(1)]
		public int RequestID;
		[Tag(2)]
		public ContinuousContractRule Rule;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UpdateContinuousContractRuleResponse : UpdateContinuousContractRuleRequest {
	}
}

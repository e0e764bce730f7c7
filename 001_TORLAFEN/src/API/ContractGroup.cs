/*
 * Named group holding its base contracts and contracts; both lists are created once and filled in
 * place by callers.
 */
namespace TORLAFEN.API
{
	using TORLAFEN.API.Bases;

	public class ContractGroup : NamedObject
	{
		internal ContractGroup(int id, string name) : base(id, name) { }

		private readonly BaseContractList _baseContracts = new BaseContractList();
		public BaseContractList BaseContracts
		{
			get { return _baseContracts; }
		}

		private readonly ContractList _contracts = new ContractList();
		public ContractList Contracts
		{
			get { return _contracts; }
		}
	}

	public class ContractGroupList : NamedList<ContractGroup> { }
}

/*
 * Declares abstract formatters that turn a Contract into a string, with empty subclasses for
 * futures, options and compound contracts, and a Description attribute subtype for compound
 * entries.
 */
namespace TORLAFEN.Data
{
	using System.ComponentModel;

	public abstract class ContractInfo
	{
		public abstract string ContractToString(Contract contract);
	}

	public abstract class FuturesContractInfo: ContractInfo {}
	public abstract class OptionsContractInfo: ContractInfo {}
	public abstract class CompoundContractInfo: ContractInfo {}

	public class CompoundDescription: DescriptionAttribute
	{
		public CompoundDescription(string description): base(description) {}
	}
}

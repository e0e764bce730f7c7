namespace TORLAFEN.Data
{
	using ProtoSharp.Core;

#if COMPACT_FRAMEWORK && PPC
	using ContinuousContracts;
#else
	using TORLAFEN.ContinuousContracts;
#endif

	public class ContinuousContractRule : IDEntity
	{
		[Tag(2)]
		public int UserID;
		
		[Tag(3)]
		public SplicingRuleType Splicing;
		
		[Tag(4)]
		public SplicingRulePriceAdjustment Adjustment;
		
		[Tag(5)]
		public string Rule;
	}
}

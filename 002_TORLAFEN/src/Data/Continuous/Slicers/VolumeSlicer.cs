namespace TORLAFEN.Data.Continuous.Slicers
{
	using System.Collections.Generic;
	using System.ComponentModel;

#if COMPACT_FRAMEWORK && PPC
	using ContinuousContracts;
#else
	using TORLAFEN.ContinuousContracts;
#endif

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class VolumeSlicer : Slicer
	{
		private readonly VolumeSplicingRule rule;

		public VolumeSlicer(List<ContractMonth> productCalendar, VolumeSplicingRule rule)
		{
			this.rule = rule;
			this.InitRanges();
		}

		private void InitRanges()
		{
		}

		public override void Update(List<ContractMonth> productCalendar)
		{
			this.InitRanges();
		}
	}

}

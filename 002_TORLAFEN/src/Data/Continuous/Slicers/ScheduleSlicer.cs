namespace TORLAFEN.Data.Continuous.Slicers
{
	using System;
	using System.Collections.Generic;
	
#if COMPACT_FRAMEWORK && PPC
	using ContinuousContracts;
#else
	using TORLAFEN.ContinuousContracts;
#endif

	using System.ComponentModel;

	/// <summary>
	/// Нарезчик по расписанию: диапазон контракта заканчивается в дату перехода из правила
	/// плюс пограничное время; контракты без правила или с отключенным правилом пропускаются
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class ScheduleSlicer : Slicer
    {
        private readonly ScheduleSplicingRule rule;
        private readonly TimeSpan borderTime;

        public ScheduleSlicer(List<ContractMonth> productCalendar, TimeSpan borderTime, ScheduleSplicingRule rule)
        {
            this.borderTime = borderTime;
            this.rule = rule;

            this.InitRanges(this.PrepareProductCalendar(productCalendar));
        }

        private void InitRanges(List<ContractMonth> productCalendar)
        {
            Chunk[] chunks = new Chunk[productCalendar.Count];

            int chunkIndex = 0;
            DateTime start = DateTime.MinValue;

            ScheduleRuleItem key = new ScheduleRuleItem();

            rule.Items.Sort(RuleComparer);

            foreach (ContractMonth cm in productCalendar)
            {
                key.ContractID = cm.ID;

                int ruleIndex = rule.Items.BinarySearch(key, RuleComparer);

                ScheduleRuleItem item = ruleIndex >= 0 && ruleIndex < rule.Items.Count ? rule.Items[ruleIndex] : null;
                // если элемент найден и он не отключен
                if (item != null && (!item.Disabled))
                {
                    DateTime end = item.SwitchDate.Date + borderTime;
                    chunks[chunkIndex] = new Chunk(start, end, cm);
                    start = end;
                    chunkIndex++;
                }
            }

            this.Chunks = new Chunk[chunkIndex];
            Array.Copy(chunks, Chunks, chunkIndex);
        }

        private static readonly IComparer<ScheduleRuleItem> RuleComparer = new RuleIDComparer();

        class RuleIDComparer : IComparer<ScheduleRuleItem>
        {
            public  int Compare(ScheduleRuleItem x, ScheduleRuleItem y)
            {
                if (x == null)
                {
                    if (y == null)
                        return 0;
                    
                    return -1;
                }

                if (y == null)
                    return 1;

                return x.ContractID.CompareTo(y.ContractID);
            }
        }


	    public override void Update(List<ContractMonth> productCalendar)
	    {
            this.InitRanges(this.PrepareProductCalendar(productCalendar));
	    }
	}

}

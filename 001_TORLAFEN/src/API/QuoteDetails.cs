/*
 * Copies a quote details record into read-only fields: a description and seven property lists,
 * each built from a list of name-value entries.
 */
namespace TORLAFEN.API
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using TORLAFEN.Data;
    using Data = TORLAFEN.Data;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class QuoteDetails
    {
        public readonly PropertyList AnalystRecommendations;
        public readonly string Description;
        public readonly PropertyList Details;
        public readonly PropertyList DividendInformation;
        public readonly PropertyList EarningsPerShare;
        public readonly PropertyList Fundamentals;
        public readonly PropertyList KeyValuationRatios;
        public readonly PropertyList OptionStatistics;

        internal QuoteDetails(Data.QuoteDetails data)
        {
            Description = data.Description;
            Details = CreatePropList(data.Details);
            Fundamentals = CreatePropList(data.Fundamentals);
            EarningsPerShare = CreatePropList(data.EarningsPerShare);
            AnalystRecommendations = CreatePropList(data.AnalystRecommendations);
            DividendInformation = CreatePropList(data.DividendInformation);
            KeyValuationRatios = CreatePropList(data.KeyValuationRatios);
            OptionStatistics = CreatePropList(data.OptionStatistics);
        }

        /// <summary>
        /// Entries are added in source order, and a null source gives an empty list, so no
        /// property-list field is ever null.
        /// </summary>
        private PropertyList CreatePropList(List<Data.QuoteDetailsProperty> list)
        {
            var res = new PropertyList();
            if (list != null)
            {
                foreach (var quoteDetailsProperty in list)
                    res.Add(quoteDetailsProperty.Name, quoteDetailsProperty.Value);
            }
            return res;
        }
    }
}

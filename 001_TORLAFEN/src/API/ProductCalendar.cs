/*
 * Builds an ID-keyed list of contract months for one base contract from data records, and keeps
 * the record list as Source.
 */
namespace TORLAFEN.API
{
    using System.Collections.Generic;

    using TORLAFEN.Data;
    using TORLAFEN.API.Bases;

    public class ProductCalendar : IDList<int, ContractMonth>
    {
        internal ProductCalendar() 
        {
        }

        internal ProductCalendar(BaseContract baseContract, List<TORLAFEN.Data.ContractMonth> contracts)
        {
            var items = new Dictionary<int, ContractMonth>(contracts.Count);

            foreach (TORLAFEN.Data.ContractMonth contractMonth in contracts)
            {
                var item = new ContractMonth(baseContract, contractMonth);

                // A later record with the same ID replaces the earlier one rather than throwing.
                items[item.ID] = item;
            }

            Dictionary = new Dictionary<int, ContractMonth>(items);
            this.Source = contracts;
        }

        internal List<TORLAFEN.Data.ContractMonth> Source { get; private set; }
    }
}

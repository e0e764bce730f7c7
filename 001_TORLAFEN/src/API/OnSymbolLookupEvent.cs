/*
 * Callback signature carrying the lookup criteria and the matching contracts found.
 */
namespace TORLAFEN.API
{
	public delegate void OnSymbolLookupEvent(SymbolLookupCriteria symbolLookup, ContractList contracts);
}

/*
 * Collection of Balance items keyed by Currency, adding no members.
 */
using TORLAFEN.API.Bases;
  
namespace TORLAFEN.API
{
	public class BalanceList : IDList<Currency, Balance> 
    {
	}
}

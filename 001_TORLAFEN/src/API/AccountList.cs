/*
 * Adds nothing to NamedList; it serves as an ID-keyed account collection.
 */
using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
	public class AccountList : NamedList<Account>
	{
		
    }
}

using System;
using System.Collections.Generic;

using TORLAFEN.API.Bases;

namespace TORLAFEN.API
{
	/// <summary>
	/// <para>IAccountOrBlock that represents an account.</para>
	/// <para>Any account that can be managed has this.</para>
	/// </summary>
	public interface IAccountOrBlock : INamed, IKeyed<string>, IComparable<IAccountOrBlock>
	{
		/// <summary>
		/// the Account this AccountOrBlock represents.
		/// </summary>
		Account Account { get; }
		/// <summary>
		/// the AllocationBlock this AccountOrBlock represents.
		/// </summary>
		AllocationBlock AllocationBlock { get; }
		/// <summary>
		/// the allocation specs for this IAccountOrBlock.<para/>
		/// "1234"  -->  {Account 1234}<para/>
		/// "50 1234 50 2345"  -->  {AllocationBlock AB1}<para/>
		/// </summary>
		string Spec { get; }
		/// <summary>
		/// Smallest order quantity allowed for this account or block.
		/// </summary>
		int MinQty { get; }

		/// <summary>
		/// Positions averaged per contract.
		/// </summary>
		IPositionWrapperList AvgPositions { get; }
		/// <summary>
		/// Positions summed per contract.
		/// </summary>
		IPositionWrapperList SummaryPositions { get; }
		/// <summary>
		/// Positions listed fill by fill.
		/// </summary>
		IPositionWrapperList DetailedPositions { get; }

		/// <summary>
		/// the balance for all this account across all currency.<para/>
		/// AKA "snapshot" shown in Account ticket
		/// </summary>
		Balance TotalBalance { get; }
		/// <summary>
		/// the balances of this account broken down by currency.<para/>
		/// Top level account can have currency that is not listed in here.<para/>
		/// If Exchange rate is not provided for different currency side.
		/// </summary>
		BalanceList Balances { get; }

		/// <summary>
		/// the parent (or owner of this Account).
		/// The Allocation Block is the top level owner(returns itself).
		/// The Account returns the AllocationBlock this Account belongs to.
		/// </summary>
		IAccountOrBlock Parent { get; }
		/// <summary>
		/// <para>the AllocationBlock which owned this IAccountOrBlock.</para>
		/// </summary>
		Account Top { get; }
		/// <summary>
		/// returns all accounts that is belonged to this IAccountOrBlock.<para/>
		/// either Account is one account and AllocationBlock has all accounts belonged to it.<para/>
		/// </summary>
		/// <seealso cref="Account.All"/>
		/// <seealso cref="AllocationBlock.All"/>
		IEnumerable<Account> All { get; }

		/// <summary>
		/// returns Name by default<para/>
		/// return the formatted string for displaying to the user.
		/// </summary>
		string DisplayName { get; }
		/// <summary>
		/// Currency that the base-currency figures are expressed in.
		/// </summary>
		Currency BaseCurrency { get; }
		/// <summary>
		/// String key for lookup. It also meets IKeyed&lt;string&gt;.
		/// </summary>
		string Key { get; }
	}
}

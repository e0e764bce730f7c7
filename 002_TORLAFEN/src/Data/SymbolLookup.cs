namespace TORLAFEN.Data
{
	/// <summary>
	/// How SymbolLookupCriteria.SearchText is matched.
	/// </summary>
	public enum SymbolLookupMode
	{
		/// <summary>The symbol equals the text.</summary>
		ExactMatch = 0,
		/// <summary>The symbol starts with the text.</summary>
		SymbolStartsWith = 1,
		/// <summary>The description starts with the text.</summary>
		DescriptionStartsWith = 2,
		/// <summary>The symbol or the description contains the text.</summary>
		AnyInclusion = 3,
	}

	public enum SymbolLookupCriteriaOptionType
	{
		Any = 0,
		Call = 1,
		Put = 2,
	}

	/// <summary>
	/// Filter on the risk lock of a contract (RiskLimitsType.Locked).
	/// </summary>
	public enum SymbolLookupCriteriaLockingType
	{
		/// <summary>No filter.</summary>
		None = 0,
		/// <summary>Only locked contracts.</summary>
		Locked = 1,
		/// <summary>Only contracts that are not locked.</summary>
		Unlocked = 2,
	}

	/// <summary>
	/// Joins SymbolLookupExpression.Operand to the criteria that holds the expression.
	/// </summary>
	public enum SymbolLookupOperator
	{
		And = 0,
		Or = 1,
	}
}

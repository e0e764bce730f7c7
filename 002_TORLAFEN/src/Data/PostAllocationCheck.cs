namespace TORLAFEN.Data
{
	/// <summary>
	/// Result of checking a post-allocation request.
	/// </summary>
	public enum PostAllocationCheckResult
	{
		NoError = 0,
		Valid = NoError,
		/// <summary>The instructions cannot be applied.</summary>
		NotValid,
		/// <summary>The account does not allow post-allocation.</summary>
		PostAllocationForbidden,
		/// <summary>Post-allocation with average price sharing is not allowed.</summary>
		PostAPSForbidden,
		/// <summary>The allocated quantities do not add up to the filled quantity.</summary>
		QuantitiesMismatch,
		/// <summary>The allocation prices do not average to the filled price.</summary>
		AverageFilledPriceMismatch,
		/// <summary>The accounts are not children of the order's account.</summary>
		InvalidHierarchy,
		/// <summary>An allocation block account is itself an allocation block.</summary>
		BlockListContainsAB,
		/// <summary>The allocation cannot be applied to the order; a new order is needed.</summary>
		NewOrderRequired,
	}

	/// <summary>
	/// Whether orders of an account may be allocated after they are filled.
	/// </summary>
	public enum PostAllocationPermission
	{
		/// <summary>The account is not a post-allocation account.</summary>
		None = 0,
		/// <summary>Post-allocation is allowed.</summary>
		Allowed,
		/// <summary>The permission is taken from the parent account.</summary>
		Parent,
		/// <summary>Post-allocation is not allowed: the same value as None, since the callers take an
		/// account that is not a post-allocation account as one that may not post-allocate (the
		/// order account of a post-allocation must not be None, its targets must be Disallowed).</summary>
		Disallowed = None,
	}
}

/*
 * Records one expiration month of a base symbol with its expiration date. ParentKey returns
 * BaseSymbol, which links each month to that symbol.
 */
namespace TORLAFEN.Data
{
	using System;
	using System.ComponentModel;
	using ProtoSharp.Core;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ContractMonth: NameChildEntity
	{
		[Tag(2)]
		public string	BaseSymbol;
		[Tag(3)]
		public DateTime	ExpirationDate;
		[Tag(4)]
		public int		ExpirationMonth;

		public override string ParentKey { get { return BaseSymbol; } }
	}
}

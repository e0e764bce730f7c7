/*
 * Holds one named string value attached to a base contract. ParentKey returns BaseContractID so
 * each parameter groups under its owner, and the constants give the known parameter names.
 */
namespace TORLAFEN.Data
{
	using System.ComponentModel;
	using ProtoSharp.Core;

	[EditorBrowsable(EditorBrowsableState.Never)]
	public class BaseContractExtendedParameter: IDChildEntity
	{
		public const string TASPair = "TASPair";
		public const string Secured = "Secured";
		public const string FxMetal = "Metal";
		public const string Weekly = "Weekly";
		public const string TASInDeltaPrice = "TASInDeltaPrice";

		[Tag(2)]
		public int BaseContractID;
		[Tag(3)]
		public string Name;
		[Tag(4)]
		public string Value;
		/// <summary>
		/// Order in which the parameters of a base contract are applied.
		/// </summary>
		[Tag(5)]
		public int Seqnum;

		public override int ParentKey { get { return BaseContractID; } }
	}

}

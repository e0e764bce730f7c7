namespace TORLAFEN.Data
{
	abstract class NamespaceDoc
	{
		protected NamespaceDoc()
			: base()
		{
		}
	}


	#region trader Contract definition

	/// <summary>
	/// For C++ client compatibility
	/// </summary>
	public class TraderContractEq : TraderContract
	{
		/// <summary>
		/// Adds no members. Only the distinct type name matters.
		/// </summary>
		public TraderContractEq()
		{
		}
	}
	#endregion
}

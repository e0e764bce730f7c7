/*
 * Both Option and Synthetic kinds count as options.
 */
namespace TORLAFEN.API
{
	using TORLAFEN.Data;

	internal static class ContractKindExtensions
	{
		public static bool IsOption(this ContractKind contractKind)
		{
			return contractKind == ContractKind.Option || contractKind == ContractKind.Synthetic;
		}
	}
}

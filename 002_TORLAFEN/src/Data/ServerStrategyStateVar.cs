using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Рекорд декларации настраиваемого значения стратегии-сервера.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ServerStrategyStateVar : ServerStrategyChild
	{
		/// <summary>
		/// Название переменной.
		/// </summary>
		[Tag(11)]
		public string Name;

		/// <summary>
		/// Тип данных настройки.
		/// </summary>
		[Tag(12)]
		public ServerStrategyParamType Type;

		/// <summary>
		/// Значение настройки, представленное в виде строки.
		/// </summary>
		[Tag(13)]
		public string Value;
	}
}

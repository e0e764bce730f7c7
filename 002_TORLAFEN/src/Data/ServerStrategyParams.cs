using System.Collections.Generic;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Конфигурация стратегии на сервере.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ServerStrategyParams : ServerStrategyChild
	{
		/// <summary>
		/// Тип стратегии.
		/// </summary>
		[Tag(11)]
		public string StrategyType;

		/// <summary>
		/// Настраиваемые параметры (и их значения).
		/// </summary>
		[Tag(12)]
		public List<ServerStrategyParam> List;
	}
}

using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Информация о доступе к конкретной бирже конкретного пользователя.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserExchange
	{
		/// <summary>
		/// Идентификатор пользователя.
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// ID биржи, к которой открыт доступ.
		/// </summary>
		[Tag(2)]
		public int ExchangeID;
	}
}

using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Информация о статусе конкретного пользователя (является ли он в данный момент подключённым).
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserStatus
	{
		/// <summary>
		/// Идентификатор пользователя.
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// Имя пользователя.
		/// </summary>
		[Tag(2)]
		public string Name;

		/// <summary>
		/// Пользователь в данный момент подключён.
		/// </summary>
		[Tag(3)]
		public bool Online;
	}
}

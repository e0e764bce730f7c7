using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Информация о доступе пользователя к группе контрактов.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserContractGroup
	{
		/// <summary>
		/// Идентификатор пользователя.
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// ID группы, к которой предоставлен доступ.
		/// </summary>
		[Tag(2)]
		public int GroupID;
	}
}

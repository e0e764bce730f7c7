using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Информация о доступе пользователя к контрактам, относящимся к определённой PitGroup.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserPitGroup
	{
		/// <summary>
		/// Идентификатор пользователя.
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// Pit, доступ к контрактам которой предоставлен.
		/// </summary>
		[Tag(2)]
		public int PitGroupID;
	}
}

using System;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Описание пользователя, вошедшего в систему.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class ClientDescription
	{
		/// <summary>
		/// Название приложения, использованного для входа.
		/// </summary>
		[Tag(1)]
		public string AppTitle;

		/// <summary>
		/// Хост-адрес, с которого осуществлён вход.
		/// </summary>
		[Tag(2)]
		public string Host;

		/// <summary>
		/// Идентификатор пользователя, вошедшего в систему.
		/// </summary>
		[Tag(3)]
		public ClientKey Key;

		/// <summary>
		/// Время входа в систему.
		/// </summary>
		[Tag(4)]
		public DateTime LoginTime;
	}
}

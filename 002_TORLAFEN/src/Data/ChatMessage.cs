using System;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Сообщение между пользователем и техподдержкой.
	/// </summary>
	public class ChatMessage
	{
		/// <summary>
		/// Константа, обозначающая системный идентификатор.
		/// </summary>
		public const int SystemID = -1;

		/// <summary>
		/// Идентификатор пользователя, отправившего сообщение.
		/// </summary>
		[Tag(1)]
		public int FromUserID;

		/// <summary>
		/// Идентификатор пользователя, которому направленно сообщение.
		/// </summary>
		[Tag(2)]
		public int ToUserID;

		/// <summary>
		/// Текст сообщения.
		/// </summary>
		[Tag(3)]
		public string Message;

		/// <summary>
		/// Время создания сообщения.
		/// </summary>
		[Tag(4)]
		public DateTime Timestamp = DateTime.UtcNow;

		/// <summary>
		/// Описание исключения.
		/// </summary>
		[Tag(5)]
		public string Exception;

		/// <summary>
		/// Идентификатор сообщения.
		/// </summary>
		[Tag(6)]
		public int ID;
	}
}

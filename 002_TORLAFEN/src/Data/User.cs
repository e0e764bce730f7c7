using System;
using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Запись пользователя.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class User : NamedEntity
	{
		/// <summary>
		/// Пароль пользователя.
		/// </summary>
		[Tag(3)]
		public string Password;

		/// <summary>
		/// Тип пользователя из UserType.
		/// </summary>
		[Tag(4)]
		public UserType Type;

		/// <summary>
		/// Включён ли пользователь.
		/// </summary>
		[Tag(7)]
		public bool Active;

		/// <summary>
		/// Категория пользователя.
		/// </summary>
		[Tag(8)]
		public int CategoryID;

		/// <summary>
		/// Страна.
		/// </summary>
		[Tag(9)]
		public string CountryCode;

		/// <summary>
		/// Штат.
		/// </summary>
		[Tag(10)]
		public string State;

		/// <summary>
		/// Дата последней смены пароля.
		/// </summary>
		[Tag(11)]
		public DateTime LastPwdResetDate;

		/// <summary>
		/// SHA пароля.
		/// </summary>
		[Tag(12)]
		public string PasswordSHA;

		/// <summary>
		/// Внешний идентификатор пользователя.
		/// </summary>
		[Tag(13)]
		public string Tag50;

		/// <summary>
		/// Не сериализуется.
		/// </summary>
		public string Contact;

		/// <summary>
		/// Не сериализуется.
		/// </summary>
		public string EMail;

		/// <summary>
		/// Не сериализуется.
		/// </summary>
		public string City;

		/// <summary>
		/// Не сериализуется.
		/// </summary>
		public string Phone;

		/// <summary>
		/// Срок действия учётной записи пользователя.
		/// </summary>
		[Tag(6)]
		public DateTime ExpirationDate = DateTime.MinValue;
	}
}

using System.ComponentModel;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Запись настраиваемого дополнительного свойства пользователя.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class UserProperty : ObjectBase, INameKey
	{
		public UserProperty()
		{
		}

		public UserProperty(string name, string value)
		{
			Name = name;
			Value = value;
		}

		/// <summary>
		/// Идентификатор пользователя.
		/// </summary>
		[Tag(1)]
		public int UserID;

		/// <summary>
		/// Название дополнительного свойства.
		/// </summary>
		[Tag(2)]
		public string Name;

		/// <summary>
		/// Значение дополнительного свойства.
		/// </summary>
		[Tag(3)]
		public string Value;

		/// <summary>
		/// Properties are keyed by name.
		/// </summary>
		public string Key
		{
			get { return Name; }
		}
	}
}

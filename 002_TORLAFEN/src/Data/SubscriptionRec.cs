using System;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// Информация о подписке на бары
	/// </summary>
	public class SubscriptionRec
	{
		/// <summary>
		/// ID пользователя, сделавшего запрос на бары
		/// </summary>
		[Tag(2)]
		public int UserID;

		/// <summary>
		/// ID контракта, бары которого были запрошены
		/// </summary>
		[Tag(3)]
		public int ContractID;

		/// <summary>
		/// Время, когда был осуществлён запрос
		/// </summary>
		[Tag(4)]
		public DateTime Date;

		/// <summary>
		/// Информация о плагине, который был использован для осуществления запроса
		/// </summary>
		[Tag(5)]
		public int SoftwareID;

		/// <summary>
		/// Type of bars requested; it is tagged last, after the fields above.
		/// </summary>
		[Tag(6)]
		public SubscriptionType SubscriptionType;
	}
}

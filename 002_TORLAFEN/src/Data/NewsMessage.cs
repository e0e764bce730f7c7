using System;
using ProtoSharp.Core;

namespace TORLAFEN.Data
{
	/// <summary>
	/// News message published on a channel; ChannelID -1 marks a system message.
	/// </summary>
	public class NewsMessage
	{
		[Tag(1)]
		public int ChannelID;

		[Tag(2)]
		public string Message;

		[Tag(3)]
		public DateTime Timestamp;
	}
}

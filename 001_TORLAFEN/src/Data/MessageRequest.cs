/*
 * Text messages sent either to one user by ToUserID or to a news channel by ChannelID, sharing the
 * Message field.
 */
namespace TORLAFEN.Data
{
	public abstract class MessageRequest : UserRequest
	{
		public string Message;

		protected MessageRequest()
		{
		}
	}

	public class ChatMessageRequest : MessageRequest
	{
		public int ToUserID;

		public ChatMessageRequest()
		{
		}
	}

	public class NewsMessageRequest : MessageRequest
	{
		public int ChannelID;

		public NewsMessageRequest()
		{
		}
	}
}

namespace TORLAFEN.Data
{
	/// <summary>
	/// Heartbeat (SerialType.Ping) that APIObjectStream sends when it has sent nothing for a while;
	/// the receiving stream drops it. Number counts the pings sent on the stream.
	/// </summary>
	class Ping : ObjectBase
	{
		public int Number;

		public Ping(int number)
		{
			Number = number;
		}
	}
}

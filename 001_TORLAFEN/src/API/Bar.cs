using System;

namespace TORLAFEN.API
{
	/// <summary>
	/// One price bar: open, high, low and close over an interval starting at Timestamp, with the
	/// volume traded in it. Bars travel to remote clients by value.
	/// </summary>
	[Serializable]
	public class Bar
	{
		internal Bar(Data.Bar bar)
		{
			Timestamp = bar.Timestamp;
			Open = bar.Open;
			High = bar.High;
			Low = bar.Low;
			Close = bar.Close;
			Volume = bar.Volume;
		}

		public DateTime Timestamp { get; private set; }

		public double Open { get; private set; }

		public double High { get; private set; }

		public double Low { get; private set; }

		public double Close { get; private set; }

		public int Volume { get; private set; }

		public override string ToString()
		{
			return string.Format("{0} O:{1} H:{2} L:{3} C:{4} V:{5}", Timestamp, Open, High, Low, Close, Volume);
		}
	}
}

using System;


namespace TORLAFEN.API
{
	/// <summary>Specifies open and close time of the position.</summary>
	public struct PositionTime:IComparable<PositionTime>
	{
		/// <summary>Empty position time.</summary>
		public static PositionTime Empty = new PositionTime(DateTime.MinValue);

		/// <summary>
		/// UTC time of the open order execution.
		/// </summary>
		public DateTime UtcTimeOpen { get; private set; }

		/// <summary>
		/// UTC time of the close order execution.
		/// </summary>
		public DateTime UtcTimeClose { get; private set; }

		/// <summary>
		/// Initializes a new instance of the PositionTime structure with open time.
		/// </summary>
		public PositionTime(DateTime utcTimeOpen)
			:this()
		{
			UtcTimeOpen = utcTimeOpen;
			// MinValue marks a position that has no close execution yet.
			UtcTimeClose = DateTime.MinValue;
		}

		/// <summary>
		/// Initializes a new instance of the PositionTime structure with open and close time.
		/// </summary>
		public PositionTime( DateTime utcTimeOpen, DateTime utcTimeClose )
			:this()
		{
			UtcTimeOpen = utcTimeOpen;
			UtcTimeClose = utcTimeClose;
		}

		/// <summary>
		/// Makes comparison of 2 values.
		/// </summary>
		public int CompareTo(PositionTime other)
		{
			int result = UtcTimeOpen.CompareTo(other.UtcTimeOpen);
			if (result == 0)
				result = UtcTimeClose.CompareTo(other.UtcTimeClose);
			return result;
		}
	}
}

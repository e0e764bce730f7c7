/*
 * Hands out process-wide increasing revision numbers, starting just above long.MinValue, stamping
 * each new value on the given Position.
 */
namespace TORLAFEN.API
{
	static class PositionRevision
	{
		static long _currentAvgPositionRevision = (long.MinValue);
		internal static long CurrentAvgPositionRevision
		{
			get { return _currentAvgPositionRevision; }
		}

		internal static void IncrementAvgPositionRevision(Position pos)
		{
			_currentAvgPositionRevision++;
			pos.Revision = _currentAvgPositionRevision;
		}
	}
}

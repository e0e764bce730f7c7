/*
 * Flag values for log categories; All combines the Datafeed, Transport and Application bits.
 */
using System;

namespace TORLAFEN.API
{
	[Flags]
	public enum LogLevel
	{
		Core = 0,
		Datafeed = 1,
		Transport = 2,
		Application = 4,
		All = 7,
	}
}

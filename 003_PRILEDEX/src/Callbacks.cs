/*
 * Declares two callback signatures: one carries a contract's latest quote fields, the other a
 * batch of ticks for a symbol.
 */
namespace PRILEDEX
{
	using System;

	public delegate void OnPriceChangedDelegate(string strContract, double Last, int LastVol, double Ask, int AskVol, double Bid, int BidVol, double Open, double High, double Low, double Prev, int TotalVol, DateTime LastTime);
	/// <summary>
	/// Tick times, prices and sizes arrive as separate arrays, together with the start and end of
	/// their range.
	/// </summary>
	public delegate void OnTicksReceivedDelegate(string strSymbol, DateTime[] TickTime, float[] TickPrice, ushort[] TickSize, DateTime StartRange, DateTime EndRange, int Updatable);
}

// Does the part of the charting program that loads PRILEDEXClass: creates it, attaches to its
// events, calls its methods in the order a host would and prints what comes back.
// Usage: PriledexHost server port user password contract [from-date] [to-date]
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRILEDEX;

static class Program
{
	/// <summary>
	/// These are static so the event lambdas and the Pump condition share them. A login failure, a
	/// disconnect or an error each ends the login wait early.
	/// </summary>
	static bool loggedIn, failed;

	/// <summary>
	/// With no done, Pump waits the full time. The call that follows the history requests relies on
	/// this.
	/// </summary>
	static void Pump(int milliseconds, Func<bool> done = null)
	{
		var until = DateTime.Now.AddMilliseconds(milliseconds);
		while (DateTime.Now < until && (done == null || !done()))
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}

	static int Main(string[] args)
	{
		if (args.Length < 5)
		{
			Console.WriteLine("usage: PriledexHost server port user password contract [from-date] [to-date]");
			return 2;
		}
		string contract = args[4];
		// With no dates given, history runs from yesterday to today. Given dates are parsed in the
		// current culture.
		DateTime from = args.Length > 5 ? DateTime.Parse(args[5]) : DateTime.Today.AddDays(-1);
		DateTime to = args.Length > 6 ? DateTime.Parse(args[6]) : DateTime.Today;
		var host = new PRILEDEXClass();
		host.OnLoginComplete += () => { loggedIn = true; Console.WriteLine("OnLoginComplete"); };
		host.OnLoginFailed += reason => { failed = true; Console.WriteLine("OnLoginFailed " + reason); };
		host.OnDisconnected += unexpected => { failed = true; Console.WriteLine("OnDisconnected unexpected=" + unexpected); };
		host.OnError += message => { failed = true; Console.WriteLine("OnError " + message); };
		host.OnContractData += (s, b, d, e, x, p) => Console.WriteLine("OnContractData {0} {1} {2:d} {3}", s, d, e, x);
		host.OnFutureContractData += (s, b, d, e, x, p, tick, size) => Console.WriteLine("OnFutureContractData {0} tick {1}", s, tick);
		host.OnOptionContractData += (s, b, d, e, x, p, strike, put) => Console.WriteLine("OnOptionContractData {0} {1} {2}", s, strike, put ? "put" : "call");
		host.OnForexContractData += (s, b, d, e, x, p) => Console.WriteLine("OnForexContractData " + s);
		host.OnPriceChanged += (s, last, lastVol, ask, askVol, bid, bidVol, o, h, l, prev, total, time) =>
			Console.WriteLine("OnPriceChanged {0} last {1} bid {2} ask {3} at {4}", s, last, bid, ask, time);
		host.OnTicksReceived += (s, times, prices, sizes, start, end, id) => Console.WriteLine("OnTicksReceived {0} {1} ticks", s, times.Length);
		host.OnMinutesReceived += (s, times, o, h, l, c, v, start, end, id) => Console.WriteLine("OnMinutesReceived {0} {1} bars", s, times.Length);
		host.OnDaysReceived += (s, times, o, h, l, c, v, start, end, id) => Console.WriteLine("OnDaysReceived {0} {1} days", s, times.Length);

		Console.WriteLine("TORLAFENConnect " + host.TORLAFENConnect(args[0], int.Parse(args[1]), args[2], args[3]));
		Pump(15000, () => loggedIn || failed);
		if (!loggedIn)
		{
			Console.WriteLine("not logged in");
			host.TORLAFENDisconnect();
			return 1;
		}
		Console.WriteLine("RequestSymbolList " + host.RequestSymbolList());
		Console.WriteLine("RequestFutureSymbolList " + host.RequestFutureSymbolList(contract));
		Console.WriteLine("RequestOptionSymbolList " + host.RequestOptionSymbolList(contract));
		Console.WriteLine("RequestForexSymbolList " + host.RequestForexSymbolList(contract));
		// A ready contract gives 1. The host goes on to subscribe even if the contract is still
		// not ready after 10 seconds, and the next line prints the state it reached.
		Pump(10000, () => host.IsContractReady(contract) == 1);
		Console.WriteLine("IsContractReady " + host.IsContractReady(contract));
		Console.WriteLine("TORLAFENSubscribe " + host.TORLAFENSubscribe(contract));
		Console.WriteLine("RequestTicks " + host.RequestTicks(contract, from, to));
		Console.WriteLine("RequestMinutes " + host.RequestMinutes(contract, from, to));
		Console.WriteLine("RequestDays " + host.RequestDays(contract, from, to));
		// This wait has no condition, so price and history replies that arrive late still print
		// before the unsubscribe.
		Pump(10000);
		Console.WriteLine("TORLAFENUnsubscribe " + host.TORLAFENUnsubscribe(contract));
		Console.WriteLine("TORLAFENDisconnect " + host.TORLAFENDisconnect());
		// OnDestroy comes last, after the disconnect, as in the host's order.
		Console.WriteLine("OnDestroy " + host.OnDestroy());
		return 0;
	}
}

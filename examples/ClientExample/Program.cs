// Connects a TORLAFENClient, waits for the login or its failure, lists what the login loaded,
// subscribes the contract named on the command line and disconnects.
// Usage: ClientExample server port user password contract
using System;
using System.Threading;
using System.Windows.Forms;
using TORLAFEN.API;

/// <summary>
/// Connects, waits for the login, asks for every base contract's contracts, polls until the named
/// one appears, subscribes it and waits for a price before disconnecting. The event handlers only
/// set flags, and Pump polls those flags, so every wait ends on its flag or its timeout. The exit
/// code is 2 for missing arguments, 1 when login did not succeed and 0 otherwise.
/// </summary>
static class Program
{
	/// <summary>
	/// Processes pending window messages every 20 ms until done returns true or the time runs out;
	/// the caller must check its own flag to tell which happened.
	/// </summary>
	static void Pump(int milliseconds, Func<bool> done)
	{
		var until = DateTime.Now.AddMilliseconds(milliseconds);
		while (DateTime.Now < until && !done())
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
	}

	static int Main(string[] args)
	{
		if (args.Length < 5)
		{
			Console.WriteLine("usage: ClientExample server port user password contract");
			return 2;
		}
		bool loggedIn = false, failed = false, priced = false;
		var client = new TORLAFENClient();
		client.OnLoginComplete += () => loggedIn = true;
		client.OnLoginFailed += reason => { failed = true; Console.WriteLine("login failed: " + reason); };
		client.OnError += ex => { failed = true; Console.WriteLine("error: " + ex.Message); };
		client.OnPriceChanged += (contract, price) => { priced = true; Console.WriteLine("{0}: last {1} bid {2} ask {3}", contract, price.LastPrice, price.BidPrice, price.AskPrice); };
		client.Connect(args[0], int.Parse(args[1]), args[2], args[3], false);
		Pump(15000, () => loggedIn || failed);
		if (!loggedIn)
		{
			Console.WriteLine("not logged in");
			client.Disconnect();
			return 1;
		}
		foreach (Account account in client.Accounts)
			Console.WriteLine("account " + account.Spec);
		foreach (ContractGroup group in client.ContractGroups)
			foreach (BaseContract baseContract in group.BaseContracts)
			{
				Console.WriteLine("{0}: {1}", group.Name, baseContract.Symbol);
				// Contracts arrive asynchronously, so the Find below polls client.Contracts rather
				// than reading it once.
				client.RequestContracts(baseContract);
			}
		Contract wanted = null;
		// The assignment inside the lambda keeps the matching contract after polling stops.
		Pump(10000, () => (wanted = Find(client, args[4])) != null);
		if (wanted == null)
			Console.WriteLine("no contract " + args[4]);
		else
		{
			client.Subscribe(wanted);
			// Unsubscribes whether or not a price arrived within the 10 seconds.
			Pump(10000, () => priced);
			client.Unsubscribe(wanted);
		}
		client.Disconnect();
		return 0;
	}

	static Contract Find(TORLAFENClient client, string symbol)
	{
		foreach (Contract contract in client.Contracts)
			if (contract.Symbol == symbol)
				return contract;
		return null;
	}
}

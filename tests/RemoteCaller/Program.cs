// The other process of the remoting test: reaches the client that the test process
// hosts over IPC, reads from it and prints the news event it raises ("none" when nobody hosts it).
using System;
using System.Threading;
using System.Windows.Forms;
using TORLAFEN.API;

static class Program
{
	static void Main(string[] args)
	{
		var remote = TORLAFENClient.ConnectRemote(args[0]);
		if (remote == null)
		{
			Console.WriteLine("none");
			return;
		}
		Console.WriteLine("spec " + remote.Accounts[int.Parse(args[1])].Spec);
		bool received = false;
		remote.OnNewsMessage += (channel, message) => { Console.WriteLine("news " + channel + ": " + message); received = true; };
		Console.WriteLine("subscribed");
		for (var until = DateTime.Now.AddSeconds(15); !received && DateTime.Now < until; Thread.Sleep(20))
			Application.DoEvents();
	}
}

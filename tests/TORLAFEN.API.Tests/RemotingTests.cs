using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using TORLAFEN.Data;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	// Job S28: a client hosted over IPC is used from another client; its events reach the caller.
	public class RemotingTests
	{
		[Fact]
		public void HostedClientIsReachedAndRaisesItsEventsAtTheCaller()
		{
			string name = "torlafen-" + Process.GetCurrentProcess().Id;
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				Assert.True(session.Ui.Invoke(() => session.Client.StartRemoteHost(name)));
				var received = new ManualResetEventSlim();
				string news = null;
				string spec = null;
				// The caller runs on a thread of its own with a message loop, as another process would.
				var caller = new Thread(() =>
				{
					var remote = TORLAFENClient.ConnectRemote(name);
					spec = remote.Accounts[10].Spec;
					remote.OnNewsMessage += (channel, message) => { news = channel + ": " + message; received.Set(); };
					session.Layer.Send(new ClientResponse { Message = new MessageRequest { NewsMessage = new Data.NewsMessage { ChannelID = -1, Message = "hello" } } });
					var until = DateTime.Now.AddSeconds(10);
					while (!received.IsSet && DateTime.Now < until)
					{
						Application.DoEvents();
						Thread.Sleep(20);
					}
				});
				caller.SetApartmentState(ApartmentState.STA);
				caller.Start();
				Assert.True(caller.Join(20000));
				Assert.Equal("ACC1", spec);
				Assert.Equal("SYSTEM: hello", news);
			}
		}
	}
}

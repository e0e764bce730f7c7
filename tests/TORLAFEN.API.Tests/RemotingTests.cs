/*
 * Hosts a logged-in client under a name unique to this process and runs RemoteCaller.exe twice as
 * a child process, reading its standard output line by line. The first run asks for a name nobody
 * hosts. The second finds the host, prints a line for the account, subscribes, and must then print
 * a news message that the test pushes through the server layer. Under Mono the executable is
 * started through the mono command.
 */
using System;
using System.Diagnostics;
using System.IO;
using TORLAFEN.Protocol;
using Xunit;

namespace TORLAFEN.API.Tests
{
	// One process hosts its client over IPC, another uses it and gets its events.
	public class RemotingTests
	{
		[Fact]
		public void HostedClientIsReachedFromAnotherProcess()
		{
			// Adding the process id keeps the host name apart from other test processes on the
			// machine.
			string name = "torlafen-" + Process.GetCurrentProcess().Id;
			using (var session = new LoggedInClient(LoginTests.Login()))
			{
				Assert.True(session.Ui.Invoke(() => session.Client.StartRemoteHost(name)));
				string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemoteCaller.exe");
				bool mono = Type.GetType("Mono.Runtime") != null;
				Func<string, Process> start = portName => Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + portName + " 10")
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
				});
				// Nobody hosts this name: ConnectRemote gives null and the process still ends cleanly.
				using (var caller = start(name + "-none"))
				{
					Assert.Equal("none", caller.StandardOutput.ReadLine());
					Assert.True(caller.WaitForExit(20000), "caller ends");
					Assert.Equal(0, caller.ExitCode);
				}
				using (var caller = start(name))
				{
					Assert.Equal("spec ACC1", caller.StandardOutput.ReadLine());
					Assert.Equal("subscribed", caller.StandardOutput.ReadLine());
					// Sent only after "subscribed" has been read, so the caller's handler is
					// already in place. Channel -1 prints as SYSTEM.
					session.Layer.Send(new ClientResponse { Message = new MessageRequest { NewsMessage = new Data.NewsMessage { ChannelID = -1, Message = "hello" } } });
					Assert.Equal("news SYSTEM: hello", caller.StandardOutput.ReadLine());
					Assert.True(caller.WaitForExit(20000), "caller ends");
					Assert.Equal(0, caller.ExitCode);
				}
			}
		}
	}
}

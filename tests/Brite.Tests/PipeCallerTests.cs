using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brite;
using BriteSessionClient;
using IxriTro;
using LandeNia.Component;
using NorneTia;
using Xunit;
using static Brite.Tests.ServiceFixture;

namespace Brite.Tests
{
	/// <summary>
	/// Stands in for Procedure.ServerTask, which cannot serve here: a byte-mode pipe of the same
	/// name that reads a line, hands it to CommandServer.Execute and writes the answer.
	/// </summary>
	internal sealed class PipeHost : IDisposable
	{
		/// <summary>
		/// Set by Dispose on the calling thread and read by the listening thread after each
		/// connection.
		/// </summary>
		private volatile bool _stop;
		private readonly Thread _thread;

		public PipeHost()
		{
			_thread = new Thread(() =>
			{
				NamedPipeServerStream next = NewServer();
				while (true)
				{
					NamedPipeServerStream pipe = next;
					pipe.WaitForConnection();
					// the name keeps listening while this one answers: under Mono a connection that
					// queued on a closed instance is reset
					next = NewServer();
					using (pipe)
					{
						string line = new StreamReader(pipe).ReadLine();
						// Dispose's wake-up client connects and closes without sending, so it
						// arrives here as a null line or with _stop set, and the loop ends.
						if (_stop || line == null) break;
						CommandServer.Execute(line, out string response);
						// The writer is never disposed, so Flush is what pushes the answer out
						// before the using block closes the pipe.
						var writer = new StreamWriter(pipe);
						writer.Write(response);
						writer.Flush();
					}
				}
				// The instance created after the last connection was never waited on. Disposing it
				// releases the pipe name for the next test.
				next.Dispose();
			}) { IsBackground = true };
			_thread.Start();
		}

		/// <summary>
		/// Allows two instances: one that is answering and the one that keeps listening under the
		/// same name.
		/// </summary>
		private static NamedPipeServerStream NewServer() => new NamedPipeServerStream(BriteCommand.PipeName, PipeDirection.InOut, 2, PipeTransmissionMode.Byte);

		/// <summary>
		/// WaitForConnection blocks, so stopping takes one real connection. _stop is set first so
		/// the thread quits on that connection instead of answering it.
		/// </summary>
		public void Dispose()
		{
			_stop = true;
			using (var client = new NamedPipeClientStream(".", BriteCommand.PipeName, PipeDirection.InOut))
			{
				client.Connect(BriteCommand.ConnectTimeout);
			}
			_thread.Join();
		}
	}

	[Collection("service")]
	public class PipeCallerTests : IDisposable
	{
		public void Dispose() => RemoveHeld();

		[Fact]
		public void ListGetAnyPingDeleteAndExportThroughThePipe()
		{
			Session ss = Hold(LicenseType.Standalone, true, x => x.AuthFileType = 3);
			using (new PipeHost())
			{
				Assert.Contains(SessionList.Parse(BriteCommand.ListSessions()).Items, x => x.Token == ss.Token);
				Assert.Equal(ss.Token, Session.ParseXmlString(BriteCommand.GetSession("dev", ss.AppId)).Token);
				Assert.Null(BriteCommand.GetSession("dev", "unknown"));
				// The service fills its list on its own schedule, so this is polled rather than
				// checked once.
				Assert.True(WaitUntil(() => BriteCommand.HasSessions(true)));
				Assert.True(BriteCommand.PingToApi(false, ""));
				Assert.False(BriteCommand.PingToApi(false, DeadUrl));

				Session other = Hold(LicenseType.Standalone);
				Assert.True(WaitUntil(() => BriteCommand.DeleteSession("dev", other.AppId)));
				Assert.False(File.Exists(other.Filename));

				string exported = SessionCommandClient.ExportAuthFile("dev", ss.AppId);
				var back = new Session();
				Assert.True(back.OpenSessionStr("", exported));
				// Exporting turns AuthFileType 3 into 4. After that the same session exports as an
				// empty string.
				Assert.Equal(4, back.AuthFileType);
				Assert.Equal("", SessionCommandClient.ExportAuthFile("dev", ss.AppId));
			}
		}

		[Fact]
		public void ClearingDropsTheListedSessions()
		{
			Session one = Hold(LicenseType.Standalone), two = Hold(LicenseType.Standalone), three = Hold(LicenseType.Standalone);
			using (new PipeHost())
			{
				// DeleteSession finds the session in its file, which a polling pass may be rewriting
				Assert.True(WaitUntil(() => { SessionCommandClient.ClearSession(one); return !File.Exists(one.Filename); }));
				Assert.True(File.Exists(two.Filename));

				Assert.True(WaitUntil(() => { SessionCommandClient.ClearAllSessions(); return SessionList.Parse(BriteCommand.ListSessions()).Items.Count == 0; }));
				Assert.False(File.Exists(two.Filename) || File.Exists(three.Filename));
			}
		}

		[Fact]
		public void LogoutsKeepTheFiles()
		{
			Session watcher = Hold(LicenseType.Standalone, true, x => x.AppName = Const.WatcherApplicationName);
			Session other = Hold(LicenseType.Standalone);
			using (new PipeHost())
			{
				SessionCommandClient.LogoutAllWatcherSessions();
				Assert.False(FromFile(watcher).IsLicenseValid);
				Assert.True(FromFile(other).IsLicenseValid);

				SessionCommandClient.LogoutAll();
				Assert.False(FromFile(other).IsLicenseValid);
				Assert.True(File.Exists(watcher.Filename) && File.Exists(other.Filename));
			}
		}

		[Fact]
		public void SwitchAndLogoutFailsWhenTheServerRefuses()
		{
			WithAuth(FileAuthType.Api, () =>
			{
				Session network = Hold(LicenseType.Network);
				Session borrowed = Hold(LicenseType.Standalone, true, x => x.IsNetwork = true);
				using (new PipeHost())
				{
					Assert.False(SessionCommandClient.SwitchAndLogout(network));
					Assert.True(FromFile(network).AloSDKLogoutCalled);
					Assert.False(SessionCommandClient.SwitchAndLogout(borrowed));
					Assert.Equal(LicenseType.Standalone, FromFile(borrowed).LicenseType);
				}
			});
		}

		[Fact]
		public void WithNothingListeningEachCallerFailsWithinItsTimeOut()
		{
			var session = new Session { Token = "t", LicenseType = LicenseType.Standalone, IsNetwork = true };
			// The seven calls run in parallel, so the whole batch should fit in one ConnectTimeout
			// plus 3000 ms of slack, not seven.
			var watch = Stopwatch.StartNew();
			var calls = new Func<object>[]
			{
				() => BriteCommand.ListSessions(), () => BriteCommand.GetSession("dev", "app"), () => BriteCommand.HasSessions(false),
				() => BriteCommand.PingToApi(false, ""), () => BriteCommand.DeleteSession("dev", "app"),
				() => SessionCommandClient.ExportAuthFile("dev", "app"), () => SessionCommandClient.SwitchAndLogout(session),
			}.Select(call => Task.Run(call)).ToArray();
			Assert.True(Task.WaitAll(calls, BriteCommand.ConnectTimeout + 3000));
			// The expected values follow the order of the calls: each caller's value for a failed
			// call.
			Assert.Equal(new object[] { "", null, false, false, false, "", false }, calls.Select(x => x.Result));
		}
	}
}

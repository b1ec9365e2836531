using System;
using System.IO;
using LandeNia.Component;
using NorneTia;
using Xunit;
using static Brite.Tests.ServiceFixture;

namespace Brite.Tests
{
	/// <summary>
	/// What the service does by itself: polling, the system-time task, start-up and stop.
	/// </summary>
	[Collection("service")]
	public class ServiceWorkTests : IDisposable
	{
		public void Dispose() => RemoveHeld();

		[Fact]
		public void PollingEndsExpiredRefusedAndDeletedSessions()
		{
			Session expired = Hold(LicenseType.Standalone, true, x => x.ExpireDate = DateTime.Now.AddMinutes(-1));
			Session refused = Hold(LicenseType.Network);
			Session deleted = Hold(LicenseType.Standalone);
			Session kept = Hold(LicenseType.Standalone);
			// The file is deleted after Hold, so polling finds a listed session whose file is
			// missing.
			File.Delete(deleted.Filename);

			// FromFile can give null while a pass rewrites the file, and the ?? false keeps
			// waiting in that case.
			Assert.True(WaitUntil(() => !FromFile(expired)?.IsLicenseValid ?? false));
			Assert.True(WaitUntil(() => !FromFile(refused)?.IsLicenseValid ?? false));
			Assert.True(WaitUntil(() => SessionService.GetSession(deleted.Token) == null));
			Assert.False(RegistryToken.Exist(deleted.Token));
			Assert.True(kept.IsLicenseValid);
		}

		[Fact]
		public void PollingTakesEndedProcessesOffTheLists()
		{
			Session ss = Hold(LicenseType.Standalone, true, x =>
			{
				x.AloSDKLogoutCalled = true;
				// An entry for a process that does not exist goes ahead of the test's own entry.
				// Polling should leave only Self with its end flag true.
				x.ProcNameList.Insert(0, "ended-" + Guid.NewGuid().ToString("N"));
				x.TheEndOfProcList.Insert(0, false);
			});
			Assert.True(WaitUntil(() => FromFile(ss)?.ProcNameList.Count == 1));
			Assert.Equal(new[] { Self }, FromFile(ss).ProcNameList);
			Assert.Equal(new[] { true }, FromFile(ss).TheEndOfProcList);
		}

		[Fact]
		public void AGrantForAnEntryBeingRemovedWatchesThatEntryAgain()
		{
			Session ss = Hold(LicenseType.Standalone);
			ss.Removed = true;   // as Remove flags it before it takes it off the list
			// The grant is already expired, so the revived entry should then be ended by polling
			// while its registry token stays.
			SessionService.CreateSessionTask(new Session { LicenseType = LicenseType.Standalone, Token = ss.Token, DevKey = ss.DevKey, AppId = ss.AppId, WinUser = WinUser, IsLicenseValid = true, ExpireDate = DateTime.Now.AddMinutes(-1), ProcNameList = { Self }, TheEndOfProcList = { true } });
			Assert.False(ss.Removed);
			Assert.True(WaitUntil(() => !FromFile(ss)?.IsLicenseValid ?? false));
			Assert.True(RegistryToken.Exist(ss.Token));
		}

		[Fact]
		public void AClockGoneBackMarksStandaloneSessions()
		{
			Session standalone = Hold(LicenseType.Standalone);
			Session network = Hold(LicenseType.Network, true, x => x.ServerUrl = DeadUrl);
			var saved = new SystemWatcher();
			saved.Create();
			// The stored time is two days ahead, so the current clock looks as if it went back.
			// The task then writes the present time back.
			saved.SystemTime = DateTime.Now.AddDays(2);
			saved.Overwrite();

			SessionService.CreateSystemTask();
			Assert.True(WaitUntil(() => FromFile(standalone).DeleteReservation));
			Assert.False(FromFile(network).DeleteReservation);
			Assert.True(WaitUntil(() => saved.Open() && saved.SystemTime < DateTime.Now.AddMinutes(1)));
		}

		[Fact]
		public void StartUpRestoresSessionFilesAndRegistrySessions()
		{
			var withToken = NewFile(LicenseType.Standalone, true);
			var withoutToken = NewFile(LicenseType.Standalone, false);
			var network = NewFile(LicenseType.Network, false);
			// This session exists only in the registry. Restore must write it a file under the
			// session directory.
			var registryOnly = new Session { LicenseType = LicenseType.Standalone, Token = Guid.NewGuid().ToString("N"), DevKey = "dev", AppId = Guid.NewGuid().ToString("N"), WinUser = WinUser, ExpireDate = DateTime.Now.AddDays(1), ProcNameList = { Self }, TheEndOfProcList = { true } };
			RegistryToken.Write(registryOnly.Token, registryOnly.SessionStr());

			SessionService.Restore();
			Assert.NotNull(SessionService.GetSession(withToken.Token));
			// A standalone file without a registry token is not restored, while a network file
			// without one is.
			Assert.Null(SessionService.GetSession(withoutToken.Token));
			Assert.NotNull(SessionService.GetSession(network.Token));
			Session restored = SessionService.GetSession(registryOnly.Token);
			Assert.True(File.Exists(restored.Filename));
			Assert.StartsWith(NorneTia.Directory.Session, restored.Filename);
		}

		/// <summary>
		/// Saves a session file without handing it to the service. The registry token is written
		/// only when token is true.
		/// </summary>
		private static Session NewFile(LicenseType type, bool token)
		{
			var ss = new Session { LicenseType = type, Token = Guid.NewGuid().ToString("N"), DevKey = "dev", AppId = Guid.NewGuid().ToString("N"), WinUser = WinUser, ServerUrl = DeadUrl, ExpireDate = DateTime.Now.AddDays(1), ProcNameList = { Self }, TheEndOfProcList = { true } };
			ss.Save(SessionUtil.GetNewSessionFileName());
			if (token) RegistryToken.Write(ss.Token, ss.SessionStr());
			return ss;
		}

		[Fact]
		public void StopLogsNetworkSessionsOutAndKeepsRefusedOnes()
		{
			Session unreachable = Hold(LicenseType.Network, true, x => x.ServerUrl = DeadUrl);
			Session refused = Hold(LicenseType.Network, true, x => x.ServerUrl = DeadUrl);
			refused.ServerUrl = Location;   // reachable only now, so it is still valid
			LandeNia.Procedure.Stop();
			Assert.True(FromFile(unreachable).AloSDKLogoutCalled);
			Assert.True(FromFile(refused).AloSDKLogoutCalled);
		}
	}
}

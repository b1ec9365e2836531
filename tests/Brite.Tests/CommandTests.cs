using System;
using System.IO;
using CommonUtil;
using IxriTro;
using LandeNia.Component;
using NorneTia;
using Xunit;
using static Brite.Tests.ServiceFixture;

namespace Brite.Tests
{
	/// <summary>
	/// Each command as Procedure.ServerTask hands it on: CommandServer.Execute(line).
	/// </summary>
	[Collection("service")]
	public class CommandTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this runs after every test.
		/// </summary>
		public void Dispose() => RemoveHeld();

		private static string Seed(string response)
		{
			// A "1 " answer carries a seed string after the two-character prefix.
			Assert.StartsWith("1 ", response);
			var seed = new SessionSeed();
			Assert.True(seed.OpenSeedStr(response.Substring(2)));
			// The fields are joined with commas, e.g. "dev,app,user,2030-01-02,w,True". The last
			// field is whether the seed's device info is this machine's for WinUser.
			return string.Join(",", seed.DevKey, seed.AppId, seed.User, seed.ExpireDate.ToString("yyyy-MM-dd"), seed.WinUser, seed.DeviceInfo == Machin.getDeviceUserId(WinUser));
		}

		[Fact]
		public void GetVersionAndEcho()
		{
			Assert.Equal("0 License_System:" + Const.SystemVersion, Run("GetVersion"));
			// An extra argument makes Execute refuse the line.
			Assert.False(CommandServer.Execute("GetVersion 1", out _));
			Assert.Equal("0", Run("Echo hello world"));
		}

		[Fact]
		public void PingAnswersWhileTheServerListens()
		{
			Assert.Equal("0", Run("Ping true " + Location));
			Assert.Equal("-1", Run("Ping true " + DeadUrl));
			// each check closes its answer, so checks past the connection limit still reach the server
			for (int i = 0; i < 12; i++) Assert.True(Util.ExistServer(Location + "/common/ping"));
			// Ping without arguments is refused.
			Assert.False(CommandServer.Execute("Ping", out _));

			Assert.Equal("0", Run("PingSession " + Hold(LicenseType.Standalone).Token));
			// a polling pass records that the session's server does not answer
			Answers("-1", "PingSession " + Hold(LicenseType.Network, true, x => x.ServerUrl = DeadUrl).Token);
		}

		[Fact]
		public void LoginIsRefusedByTheServerOrGivesASeed()
		{
			string app = Guid.NewGuid().ToString("N");
			string line = $"Login dev {app} user pw x True proc 1 {WinUser} 2030-01-02 ";
			// The server at Location refuses this login, and no session is stored.
			Assert.Equal("-1", Run(line + Location));
			Assert.Null(SessionService.GetSession("dev", app, null, WinUser));

			// An unreachable server gives a seed instead of a refusal. Under File auth, even a
			// reachable server gives one.
			Assert.Equal($"dev,{app},user,2030-01-02,{WinUser},True", Seed(Run(line + DeadUrl)));
			WithAuth(FileAuthType.File, () => Assert.Equal($"dev,{app},user,2030-01-02,{WinUser},True", Seed(Run(line + Location))));
		}

		[Fact]
		public void LoginJoinsAHeldSessionOncePerProcess()
		{
			Session ss = Hold(LicenseType.Standalone);
			string line = $"Login dev {ss.AppId} user pw x True other 1 {WinUser} 2030-01-02 {Location}";
			// Joining answers "0 token user". A second login with the same process name is
			// refused.
			Assert.Equal($"0 {ss.Token} user", Run(line));
			Assert.Equal("-1", Run(line));
			// Both process names carry end flag true, taken from the True argument of the line.
			Assert.Equal(new[] { Self, "other" }, ss.ProcNameList);
			Assert.Equal(new[] { true, true }, ss.TheEndOfProcList);

			// the next passes still run: an expired session turns invalid
			ss.ExpireDate = DateTime.Now.AddDays(-1);
			// The check runs in a later pass, hence the wait.
			Assert.True(WaitUntil(() => !ss.IsLicenseValid));
		}

		[Fact]
		public void RestoreGivesTheHeldSessionToThisDevice()
		{
			Session ss = Hold(LicenseType.Standalone);
			Assert.Equal($"0 {ss.Token} user", Run($"Restore dev {ss.AppId} user {WinUser} other False"));
			Assert.Equal(new[] { Self, "other" }, ss.ProcNameList);
			// The False argument of Restore becomes the new process's end flag.
			Assert.Equal(new[] { true, false }, ss.TheEndOfProcList);
			Assert.Equal("-1", Run($"Restore dev unknown user {WinUser} other False"));

			Session moved = Hold(LicenseType.Standalone, true, x => x.DeviceInfo = "another-device");
			// A session whose DeviceInfo is another device's cannot be restored here.
			Assert.Equal("-1", Run($"Restore dev {moved.AppId} user {WinUser} other False"));
		}

		[Fact]
		public void LogoutDropsAProcessOrLogsOutAtTheServer()
		{
			WithAuth(FileAuthType.Api, () =>
			{
				Session ss = Hold(LicenseType.Network, true, x => { x.ProcNameList.Add("p2"); x.TheEndOfProcList.Add(false); });
				// Dropping one of two processes answers 0 and keeps the session with the remaining
				// one.
				Assert.Equal("0", Run($"Logout {ss.Token} p2"));
				Assert.Equal(new[] { Self }, ss.ProcNameList);
				Assert.Equal(new[] { true }, ss.TheEndOfProcList);
				Assert.Equal("-1", Run($"Logout {ss.Token} unknown"));

				// Under Api auth, the last process's logout reaches the server logout, yet it
				// answers -1 here.
				Assert.Equal("-1", Run($"Logout {ss.Token} {Self}"));
				Assert.True(FromFile(ss).AloSDKLogoutCalled);
			});

			Session held = Hold(LicenseType.Standalone);
			string response = Run($"Logout {held.Token} {Self}");
			// A Standalone session's last logout answers "1 " followed by a session string, and
			// the stored file turns invalid.
			Assert.StartsWith("1 ", response);
			Assert.True(new Session().OpenSessionStr("", response.Substring(2)));
			Assert.False(FromFile(held).IsLicenseValid);
			Assert.Equal("-1", Run("Logout unknown " + Self));
		}

		[Fact]
		public void AskAnswersForValidSessions()
		{
			Session valid = Hold(LicenseType.Standalone);
			Session invalid = Hold(LicenseType.Standalone, false);
			Assert.Equal("0", Run("AskS " + valid.Token));
			Assert.Equal("-1", Run("AskS " + invalid.Token));
			Assert.Equal("-1", Run("AskS unknown"));
			Assert.Equal("0", Run("Ask " + valid.Token));
			Assert.Equal("-1", Run("Ask unknown"));

			Session network = Hold(LicenseType.Network);
			Assert.Equal("0", Run("AskS " + network.Token));
			// Under Api auth, Ask fails for a network session even though AskS succeeds.
			WithAuth(FileAuthType.Api, () => Assert.Equal("-1", Run("Ask " + network.Token)));
		}

		[Fact]
		public void LicenceModeSwitchesNeedTheApiAndTheServer()
		{
			Session ss = Hold(LicenseType.Network);
			Assert.Equal("-1", Run("CSA " + ss.Token));
			Assert.Equal("-1", Run($"SWLICSA {ss.Token} 2030-01-02"));
			Assert.Equal("-1", Run("SWLICNIC " + ss.Token));
			WithAuth(FileAuthType.Api, () =>
			{
				Assert.Equal("-1", Run($"SWLICSA {ss.Token} 2030-01-02"));
				Assert.Equal("-1", Run("SWLICNIC " + ss.Token));
			});
			// Every switch failed, so the license type is unchanged.
			Assert.Equal(LicenseType.Network, ss.LicenseType);

			Assert.Equal("0 SA", Run("LICTP " + Hold(LicenseType.Standalone).Token));
			Assert.Equal("-1", Run("LICTP unknown"));
		}

		[Fact]
		public void SwitchAppIsRefused()
		{
			Session ss = Hold(LicenseType.Network);
			// The doubled braces survive interpolation as {0}, the app id slot that string.Format
			// fills below.
			string line = $"SwitchApp dev {{0}} user pw {WinUser} ";
			Assert.Equal("-1", Run(string.Format(line, "other")));
			WithAuth(FileAuthType.Api, () =>
			{
				Assert.Equal("-1", Run(string.Format(line, ss.AppId)));
				// Under Api auth, another app id gives "-1 Failed", while the session's own app id
				// gives a bare -1.
				Assert.Equal("-1 Failed", Run(string.Format(line, "other")));
			});
		}

		[Fact]
		public void DeleteSessionDropsTheFileAndThePolling()
		{
			Session ss = Hold(LicenseType.Standalone);
			Answers("0", $"DeleteSession dev {ss.AppId} {WinUser}");
			Assert.False(File.Exists(ss.Filename));
			Assert.True(ss.Removed);
			Assert.Null(SessionService.GetSession(ss.Token));
			Assert.False(RegistryToken.Exist(ss.Token));
			// The session is gone, so a second delete is refused.
			Assert.Equal("-1", Run($"DeleteSession dev {ss.AppId} {WinUser}"));
		}

		[Fact]
		public void GetListAndAnyDescribeTheUsersSessions()
		{
			Session ss = Hold(LicenseType.Standalone);
			string get = Run($"GET dev {ss.AppId} {WinUser}");
			Assert.StartsWith("0 ", get);
			Assert.Equal(ss.Token, Session.ParseXmlString(FileUtil.Decryption(get.Substring(2))).Token);
			Assert.Equal("-1", Run($"GET dev unknown {WinUser}"));

			string list = Run("LIST " + WinUser);
			Assert.Contains(SessionList.Parse(FileUtil.Decryption(list.Substring(2))).Items, x => x.Token == ss.Token);
			// An unknown user still gets "0 " and an empty list, not a failure.
			Assert.Equal("0 ", Run("LIST nobody").Substring(0, 2));
			Assert.Empty(SessionList.Parse(FileUtil.Decryption(Run("LIST nobody").Substring(2))).Items);

			Answers("0 1", "ANY 0 " + WinUser);
			Assert.Equal("0 0", Run("ANY 0 nobody"));
			// A flag that is not a number is refused.
			Assert.Equal("-1", Run("ANY x " + WinUser));
		}

		[Fact]
		public void AnyCountsOnlyValidSessionsWithOne()
		{
			string user = "any-" + Guid.NewGuid().ToString("N");
			Hold(LicenseType.Standalone, false, x => x.WinUser = user);
			Assert.Equal("0 1", Run("ANY 0 " + user));
			// ANY 0 counts every session, while ANY 1 counts only valid ones.
			Assert.Equal("0 0", Run("ANY 1 " + user));
			Hold(LicenseType.Standalone, true, x => x.WinUser = user);
			Answers("0 1", "ANY 1 " + user);
		}

		[Fact]
		public void PutFileWritesUnlessItExists()
		{
			string folder = Path.Combine(NorneTia.Directory.ApplicationData, "Put" + Guid.NewGuid().ToString("N"));
			// Every argument is encrypted, so text with spaces or Japanese fits the
			// space-separated line. The last word is the overwrite flag: 0 keeps an existing file,
			// 1 overwrites it, and anything else is refused.
			string line = $"PUTFILE {FileUtil.Encryption("データ")} {FileUtil.Encryption(folder)} {FileUtil.Encryption("a.txt")} ";
			Assert.Equal("0", Run(line + "0"));
			Assert.Equal("データ", File.ReadAllText(Path.Combine(folder, "a.txt")));
			Assert.Equal("-1 対象ファイルはすでに存在します。", Run(line + "0"));
			Assert.Equal("0", Run(line + "1"));
			Assert.Equal("-1 上書きフラグが不正です。", Run(line + "x"));

			System.IO.Directory.CreateDirectory(Path.Combine(folder, "sub"));
			Assert.Equal("0", Run($"CLEARFILES {FileUtil.Encryption(folder)} {WinUser}"));
			// CLEARFILES empties subfolders as well as files.
			Assert.Empty(System.IO.Directory.GetFileSystemEntries(folder));

			// Refused paths include the data root, with or without a trailing separator, its Agent
			// and Session folders, the temp folder, and a ".." path that resolves to Agent.
			foreach (string denied in new[] { NorneTia.Directory.ApplicationData, NorneTia.Directory.Agent, NorneTia.Directory.Session, Path.GetTempPath(),
				NorneTia.Directory.ApplicationData + Path.DirectorySeparatorChar, Path.Combine(folder, "..", "Agent") })
			{
				Assert.Equal("-1 許可されていません。", Run($"CLEARFILES {FileUtil.Encryption(denied)} {WinUser}"));
			}
			Assert.Equal("-1 フォルダがありません。", Run($"CLEARFILES {FileUtil.Encryption(folder + "x")} {WinUser}"));
		}

		[Fact]
		public void ExportHandsTheSessionOver()
		{
			Session one = Hold(LicenseType.Standalone, true, x => x.AuthFileType = 1);
			string response = Run($"ExportSession dev {one.AppId} {WinUser}");
			Assert.StartsWith("0 ", response);
			var exported = new Session();
			exported.OpenSessionStr("", response.Substring(2));
			// Export turns AuthFileType 1 into 2 and 3 into 4, and removes the session from this
			// device.
			Assert.Equal(2, exported.AuthFileType);
			Assert.False(File.Exists(one.Filename));
			Assert.Null(SessionService.GetSession(one.Token));

			Session three = Hold(LicenseType.Standalone, true, x => x.AuthFileType = 3);
			Assert.StartsWith("0 ", response = Run($"ExportSession dev {three.AppId} {WinUser}"));
			exported.OpenSessionStr("", response.Substring(2));
			Assert.Equal(4, exported.AuthFileType);

			Session two = Hold(LicenseType.Standalone, true, x => x.AuthFileType = 2);
			// Type 2 cannot be exported and stays held.
			Assert.Equal("-1", Run($"ExportSession dev {two.AppId} {WinUser}"));
			Assert.NotNull(SessionService.GetSession(two.Token));
			Assert.Equal("-1", Run($"ExportSession dev unknown {WinUser}"));
		}

		/// <summary>
		/// This builds a session string as another export would give it: on this device and valid
		/// for a day.
		/// </summary>
		private static string Exported(int authFileType, Action<Session> change = null)
		{
			var ss = new Session
			{
				LicenseType = LicenseType.Standalone, Token = Guid.NewGuid().ToString("N"), DevKey = "dev", AppId = Guid.NewGuid().ToString("N"),
				User = "user", IsLicenseValid = true, ExpireDate = DateTime.Now.AddDays(1), TermDate = DateTime.Now.AddDays(30),
				AuthFileType = authFileType, DeviceInfo = Machin.getDeviceUserId(WinUser),
			};
			change?.Invoke(ss);
			return ss.SessionStr();
		}

		[Fact]
		public void ImportTakesAHandedOverSessionOnce()
		{
			string line = "ImportSession {0} True " + Self + " " + WinUser;
			string data = Exported(3);
			Assert.Equal("0", Run(string.Format(line, data)));
			var imported = new Session();
			imported.OpenSessionStr("", data);
			Session held = SessionService.GetSession(imported.Token);
			Assert.NotNull(held);
			Assert.False(held.IsNetwork);
			// The same data cannot be imported twice.
			Assert.Equal("-1", Run(string.Format(line, data)));

			Assert.Equal("0", Run(string.Format(line, Exported(1))));
			foreach (int type in new[] { 0, 2, 4 })
			{
				// Only types 1 and 3 can be imported.
				Assert.Equal("-1", Run(string.Format(line, Exported(type))));
			}
			Assert.Equal("-1", Run(string.Format(line, Exported(3, x => x.DeviceInfo = "another-device"))));
			// A session from another device, or one with ApplyDate two days ahead, is refused.
			Assert.Equal("-1", Run(string.Format(line, Exported(3, x => x.ApplyDate = DateTime.Now.AddDays(2)))));
		}

		[Fact]
		public void SeedFileGivesASeed()
		{
			Assert.Equal($"dev,app,user,2030-01-02,{WinUser},True", Seed(Run($"SeedFile dev app user pw 1 {WinUser} 2030-01-02 {Location}")));
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CommonUtil;
using IxriTro;
using LandeNia.Component;
using Microsoft.Win32;
using NorneTia;
using Xunit;

namespace Brite.Tests
{
	/// <summary>
	/// The service's own start-up (ini beside the program, folders, thread pool, Restore), with the licence
	/// stand-in listening where the ini points.
	/// </summary>
	public class ServiceFixture : IDisposable
	{
		public static string Location => new IniFile(Const.ConfigFile).GetValue(Const.SecSystem, Const.KeyLocation);
		public const string DeadUrl = "http://127.0.0.1:1";
		public static string WinUser => Environment.UserName;
		public static string Self => Process.GetCurrentProcess().ProcessName;

		public LicenseServer.LicenseServer Server { get; private set; }

		private static readonly List<Session> Held = new List<Session>();

		public ServiceFixture()
		{
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\Pribedex2", false);
			FileUtil.DeleteDirectory(NorneTia.Directory.Session);
			Server = new LicenseServer.LicenseServer(Location);
			ApiConfig.Initialize();
			Util.CreateAppDirectory();
			ThreadUtil.SetThreadPool(50, 100);
			SessionService.Restore();
			ApiConfig.Interval = 1000;
		}

		public void Dispose()
		{
			Server.Dispose();
		}

		/// <summary>
		/// Runs action with the given FileAuth, then goes back to the ini's None.
		/// </summary>
		public static void WithAuth(FileAuthType auth, Action action)
		{
			ApiConfig.FileAuth = auth;
			try { action(); }
			finally { ApiConfig.FileAuth = FileAuthType.None; }
		}

		public static string Run(string line)
		{
			Assert.True(CommandServer.Execute(line, out string response));
			return response;
		}

		/// <summary>
		/// A session as CommandFunction.Login makes it after a grant, handed to the service.
		/// </summary>
		public static Session Hold(LicenseType type, bool valid = true, Action<Session> change = null)
		{
			var ss = new Session
			{
				LicenseType = type, Token = Guid.NewGuid().ToString("N"), DevKey = "dev", AppId = Guid.NewGuid().ToString("N"),
				AppName = "app", User = "user", Password = "pw", IsLicenseValid = valid, IsNetwork = type == LicenseType.Network,
				ExpireDate = DateTime.Now.AddDays(1), TermDate = DateTime.Now.AddDays(30), DeviceInfo = Machin.getDeviceUserId(WinUser),
				WinUser = WinUser, ServerUrl = Location, ProcNameList = { Self }, TheEndOfProcList = { true },
			};
			change?.Invoke(ss);
			if (type == LicenseType.Standalone)
			{
				RegistryToken.Write(ss.Token, ss.SessionStr());
			}
			SessionService.CreateSessionTask(ss);
			Held.Add(ss);
			return ss;
		}

		/// <summary>
		/// The sessions held by the test that ends stop being polled, as the service removes them.
		/// </summary>
		public static void RemoveHeld()
		{
			Held.ForEach(x => SessionService.Remove(x));
			Held.Clear();
		}

		/// <summary>
		/// The session's file as it stands (read again when it was caught while being rewritten).
		/// </summary>
		public static Session FromFile(Session ss)
		{
			var back = new Session();
			return WaitUntil(() => back.Open(ss.Filename), 300) ? back : null;
		}

		/// <summary>
		/// A command that reads the session files (ANY, DeleteSession) misses a session while a
		/// polling pass rewrites its file: the line is run again until it answers, within a deadline.
		/// </summary>
		public static void Answers(string expected, string line)
		{
			string response = null;
			WaitUntil(() => (response = Run(line)) == expected);
			Assert.Equal(expected, response);
		}

		public static bool WaitUntil(Func<bool> condition, int ms = 5000)
		{
			for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < ms; Thread.Sleep(50))
			{
				if (condition()) return true;
			}
			return condition();
		}
	}

	[CollectionDefinition("service")]
	public class ServiceCollection : ICollectionFixture<ServiceFixture>
	{
	}
}

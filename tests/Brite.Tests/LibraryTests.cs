using System;
using System.IO;
using System.Linq;
using CommonUtil;
using NorneTia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brite.Tests
{
	public class LibraryTests
	{
		private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");

		private static Session NewSession() => new Session
		{
			LicenseType = LicenseType.Standalone, Token = Guid.NewGuid().ToString(), DevKey = "dev", AppId = "app",
			AppName = "アプリ", User = "user", IsLicenseValid = true, ExpireDate = DateTime.Now.AddDays(3).Date,
			AuthFileType = 3, IsNetwork = false, WinUser = Environment.UserName,
			ProcNameList = { "procA", "procB" }, TheEndOfProcList = { true, false },
		};

		[Fact]
		public void SessionIsSavedEncryptedReadBackAndOverwritten()
		{
			string file = TempFile();
			Session ss = NewSession();
			Assert.True(ss.Save(file));
			// The file is encrypted, so the Japanese app name does not appear in plain text.
			Assert.DoesNotContain("アプリ", File.ReadAllText(file));

			var back = new Session();
			Assert.True(back.Open(file));
			Assert.Equal(new object[] { ss.LicenseType, ss.Token, ss.AppName, ss.IsNetwork, ss.ExpireDate, ss.AuthFileType },
				new object[] { back.LicenseType, back.Token, back.AppName, back.IsNetwork, back.ExpireDate, back.AuthFileType });
			Assert.Equal(new[] { "procA", "procB" }, back.ProcNameList);
			Assert.Equal(new[] { true, false }, back.TheEndOfProcList);

			// Save keeps an existing file; only Overwrite rewrites it
			back.IsLicenseValid = false;
			Assert.True(back.Save(file));
			Assert.True(new Session().Open(file) && SessionOf(file).IsLicenseValid);
			Assert.True(back.Overwrite());
			Assert.False(SessionOf(file).IsLicenseValid);

			File.WriteAllText(file, "not a session");
			// Content that cannot be read makes Open return false instead of throwing.
			Assert.False(new Session().Open(file));
		}

		private static Session SessionOf(string file)
		{
			var ss = new Session();
			ss.Open(file);
			return ss;
		}

		[Fact]
		public void SessionListIsParsedAllOrNothing()
		{
			var list = new SessionList();
			list.Items.Add(NewSession());
			list.Items.Add(NewSession());
			string xml = list.ToString();
			Assert.Equal(list.Items.Select(x => x.Token), SessionList.Parse(xml).Items.Select(x => x.Token));

			// a second session with a process name but no end flag makes the whole list fail
			string broken = xml.Replace("<プロセス終了時フラグ>false</プロセス終了時フラグ>", "");
			broken = broken.Substring(0, broken.LastIndexOf("<プロセス終了時フラグ>")) + broken.Substring(broken.LastIndexOf("</プロセス終了時フラグ>") + "</プロセス終了時フラグ>".Length);
			Assert.Empty(SessionList.Parse(broken).Items);
			// Malformed XML gives an empty list, not an exception.
			Assert.Empty(SessionList.Parse("<x").Items);
		}

		[Fact]
		public void SessionSeedIsSavedAndReadBack()
		{
			var seed = new SessionSeed { DevKey = "dev", AppId = "app", User = "u", ExpireDate = new DateTime(2030, 1, 2), WinUser = "w" };
			string file = TempFile();
			Assert.True(seed.Save(file));
			var back = new SessionSeed();
			Assert.True(back.Open(file));
			Assert.Equal(new object[] { "dev", "app", "u", new DateTime(2030, 1, 2), "w" }, new object[] { back.DevKey, back.AppId, back.User, back.ExpireDate, back.WinUser });
			Assert.True(new SessionSeed().OpenSeedStr(seed.GetSeedStr()));
			// Assert.Throws needs the exact type, so a bad seed must throw Exception itself, not a
			// subclass.
			Assert.Throws<Exception>(() => new SessionSeed().OpenSeedStr("@@"));
		}

		[Fact]
		public void SystemWatcherCreatesOnceAndOverwrites()
		{
			var sw = new SystemWatcher();
			// The file is deleted first so that Create starts with no file.
			File.Delete(sw.Filename);
			Assert.True(sw.Create());
			var back = new SystemWatcher();
			Assert.True(back.Open());
			// Create stamps SystemTime with the current time.
			Assert.InRange((DateTime.Now - back.SystemTime).TotalMinutes, 0, 1);

			back.SystemTime = new DateTime(2020, 5, 6, 7, 8, 9);
			Assert.True(back.Overwrite());
			Assert.True(sw.Create());   // an existing file is kept
			Assert.True(sw.Open());
			Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), sw.SystemTime);
		}

		[Fact]
		public void RegistryTokenKeepsSessionsInChunks()
		{
			string token = Guid.NewGuid().ToString();
			// At 2503 characters, the value is long enough to be split into chunks.
			string sessionStr = new string('x', 2500) + "end";
			RegistryToken.Write(token, sessionStr);
			Assert.True(RegistryToken.Exist(token));
			Assert.Equal(sessionStr, RegistryToken.ReadSession(token));
			// List gives tokens without their dashes.
			Assert.Contains(token.Replace("-", ""), RegistryToken.List());

			RegistryToken.Delete(token);
			Assert.False(RegistryToken.Exist(token));
			Assert.Null(RegistryToken.ReadSession(token));

			// The imported mark is kept apart from the session entry and is absent until written.
			Assert.False(RegistryToken.ExistImported(token));
			RegistryToken.WriteImported(token);
			Assert.True(RegistryToken.ExistImported(token));
		}

		[Fact]
		public void IniFileReadsWritesAndErases()
		{
			string file = TempFile();
			// This covers a comment line, a comment after a section, "=" inside a quoted value, a
			// quoted value with a space, and the same key in two sections.
			File.WriteAllLines(file, new[] { "; comment", "[System]; note", "Location = \"http://a=b\"", "Interval = 300", "Key = \"v a\"", "[Other]", "Location = other" });
			var ini = new IniFile(file);
			Assert.Equal(new[] { "System", "Other" }, ini.GetSections());
			Assert.Equal("http://a=b", ini.GetValue("System", "Location"));
			Assert.Equal(300m, ini.GetValue("System", "Interval", 5m));
			Assert.Equal("def", ini.GetValue("System", "Missing", "def"));

			Assert.True(ini.SetValue("System", "FileAuth", 1m));
			Assert.True(ini.SetValue("New", "Key", "v a"));
			// With false as the last argument, a missing key is not created and the result is
			// false.
			Assert.False(ini.SetValue("System", "Absent", "x", false));
			var again = new IniFile(file);
			Assert.Equal(1m, again.GetValue("System", "FileAuth", 0m));
			Assert.Equal("v a", again.GetValue("New", "Key"));
			Assert.Equal("other", again.GetValue("Other", "Location"));

			Assert.True(again.EraseKey("System", "Interval"));
			// Erasing a key that is already gone gives false.
			Assert.False(again.EraseKey("System", "Interval"));
			Assert.Equal(5m, new IniFile(file).GetValue("System", "Interval", 5m));
			Assert.True(again.EraseSection("New"));
			Assert.False(new IniFile(file).ExistsSection("New"));
			Assert.Equal("v a", new IniFile(file).GetValue("System", "Key"));   // the same line in an earlier section stays
		}

		[Fact]
		public void ParseUtilReadsAndWritesDates()
		{
			// Only the date part is kept, and the time and offset are dropped. A partial date
			// gives 1900-01-01.
			Assert.Equal(new DateTime(2001, 2, 17), ParseUtil.ParseDateTimeStr("2001-02-17T12:20:01+09:00"));
			Assert.Equal(new DateTime(1900, 1, 1), ParseUtil.ParseDateTimeStr("2001-02"));
			Assert.Equal(new DateTime(1900, 1, 1), ParseUtil.StrToDateTime("not a date"));
			// The time is dropped and the offset is written as a fixed +09:00.
			Assert.Equal("2024-03-05T00:00:00+09:00", ParseUtil.DateTimeToStr(new DateTime(2024, 3, 5, 13, 0, 0)));
			Assert.Equal(7, ParseUtil.StrToInt("7"));
			// "yes" does not count as true.
			Assert.False(ParseUtil.StrToBool("yes"));
		}

		[Fact]
		public void DeviceIdIsBoundedAndComputerNameIsTheMachines()
		{
			string id = Machin.getDeviceUserId(Environment.UserName);
			// The id is 1 to 270 characters, is the same for the same user, and differs between
			// users.
			Assert.InRange(id.Length, 1, 270);
			Assert.Equal(id, Machin.getDeviceUserId(Environment.UserName));
			Assert.NotEqual(id, Machin.getDeviceUserId("someone-else"));
			Assert.Equal(Environment.MachineName, Machin.GetComputerName());
		}

		[Fact]
		public void ReleasedSharedMemoryIsGone()
		{
			string name = "mem-" + Guid.NewGuid();
			Assert.True(ShareMemory.Create(name));
			Assert.True(ShareMemory.Exist(name));
			ShareMemory.Release(name);
			Assert.False(ShareMemory.Exist(name));
		}

		[Fact]
		public void ThreadPoolKeepsItsIoMaximum()
		{
			// The IO maximum is set first so that its value is known. SetThreadPool(50, 100) then
			// leaves workers at 100 and IO at 300.
			Assert.True(System.Threading.ThreadPool.SetMaxThreads(200, 300));
			ThreadUtil.SetThreadPool(50, 100);
			System.Threading.ThreadPool.GetMaxThreads(out int workers, out int io);
			Assert.Equal(new[] { 100, 300 }, new[] { workers, io });
		}

		[Fact]
		public void InfoLogIsWrittenOnlyWhileItsFlagExists()
		{
			// The folders must exist before the flag file can be created.
			Util.CreateAppDirectory();
			string on = "info-on-" + Guid.NewGuid(), off = "info-off-" + Guid.NewGuid();
			FileUtil.CreateFile(Const.WriteInfoLogFile);
			SystemLog.WriteInfo(on);
			FileUtil.DeleteFile(Const.WriteInfoLogFile);
			SystemLog.WriteInfo(off);
			string log = string.Join("", System.IO.Directory.GetFiles(NorneTia.Directory.ProcessLog).Select(ReadShared));
			Assert.Contains(on, log);
			Assert.DoesNotContain(off, log);
		}

		internal static string ReadShared(string file)
		{
			// FileShare.ReadWrite lets this read succeed while a log writer holds the file open
			// with the same share.
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}
	}
}

using System.Diagnostics;
using System.IO;
using System.Reflection;
using NorneTia;
using Xunit;

namespace Brite.Tests
{
	/// <summary>
	/// The built programs, run as a user would.
	/// </summary>
	public class ProgramTests
	{
		private static void RunAgent(string args)
		{
			// The module path is quoted so a path with spaces stays a single argument to mono.
			using (Process agent = Process.Start(new ProcessStartInfo("mono", $"\"{ModuleName.Agent}\" {args}") { UseShellExecute = false }))
			{
				// the watchdog ends the loop, because no service BriteRuntime2 runs here
				Assert.True(agent.WaitForExit(30000));
			}
		}

		private static bool[] Flags() => new[] { File.Exists(Const.UseMonitoringFile), File.Exists(Const.LoginMonitoringFile), File.Exists(Const.WriteInfoLogFile) };

		[Fact]
		public void AgentSetsAndClearsItsFlagFiles()
		{
			Util.CreateAppDirectory();
			// Removed first so the login flag seen afterwards must come from the agent.
			File.Delete(Const.LoginMonitoringFile);
			RunAgent("/monitoring");
			Assert.Equal(new[] { true, true, false }, Flags());
			RunAgent("/monitoring /infolog");
			Assert.Equal(new[] { true, true, true }, Flags());
			// With no switches all three flags stay as they were. An unrecognised switch clears
			// the monitoring and info-log flags but keeps the login one.
			RunAgent("");
			Assert.Equal(new[] { true, true, true }, Flags());
			RunAgent("/x");
			Assert.Equal(new[] { false, true, false }, Flags());
		}

		[Fact]
		public void TheConsoleTrayIconLoads()
		{
			Assembly console = Assembly.LoadFrom(ModuleName.ConsoleWindow);
			// The generated resource property is internal and static, so it is read through
			// reflection with a null target.
			var icon = (System.Drawing.Icon)console.GetType("ConsoleWindow.Properties.Resources")
				.GetProperty("brite_runtime_2", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			Assert.Equal(16, icon.Width);
		}
	}
}

using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using NorneTia;
using CommonUtil;

namespace ConsoleWindow
{
	class Program
	{
		private static ConsoleWindow _wnd;

		/// <summary>
		///  エントリメソッド
		/// </summary>
		[STAThread]
		public static int Main()
		{
			Mutex mutex = null;
			try
			{
				// When another copy already holds the mutex, this one only drops the show-request
				// file for the running copy and exits with -1.
				if (!MutexUtil.CanStartup(ref mutex, ProcessName.ConsoleWindow))
				{
					FileUtil.CreateFile(NorneTia.Const.ConsoleDialogShow);
					return -1;
				}

				_wnd = new ConsoleWindow();

				// Runs Watchdog every 1000 ms for the life of the window.
				var timer = new WatchdogTimer(1000, Watchdog);
				timer.Start();

				var app = new System.Windows.Application();
				app.Run(_wnd);

				// Written again after the window closes; the timer of the next console to start
				// (Tm2OnTick) reads it and shows its window.
				FileUtil.CreateFile(NorneTia.Const.ConsoleDialogShow);
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[ConsoleWindow] " + ex.ToString());
				return 1;
			}
			finally
			{
				// Runs on every exit path, including the early return.
				MutexUtil.Release(mutex);
			}
			return 0;
		}

		public static void Watchdog()
		{
			if (!NorneTia.Util.RunService())
			{
				_wnd.Destroy();
			}

			// Agentの常駐
			if (!ProcessUtil.Exist(ProcessName.Agent, ModuleName.Agent))
			{
				ProcessUtil.Start(ModuleName.Agent, false, System.Diagnostics.ProcessWindowStyle.Normal);
			}
		}
	}
}

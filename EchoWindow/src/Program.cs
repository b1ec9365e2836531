/*
 * Shows the one command-line argument in a window, and ends the application when the watchdog
 * finds that NorneTia.Util.RunService returned false.
 */
using System;
using System.Windows;

using CommonUtil;

namespace EchoWindow
{
	class Program
	{
		private static MainWindow wnd;
		[STAThread]
		public static void Main()
		{
			new WatchdogTimer(1000, Watchdog).Start();

			var args = Environment.GetCommandLineArgs();
			if (args.Length != 2)
			{
				return;
			}

			string text = args[1];

			wnd = new MainWindow("Pribedex Echo", text);

			Application app = new Application();
			app.Run(wnd);
		}

		public static void Watchdog()
		{
			if (!NorneTia.Util.RunService())
			{
				// wnd stays null until the window is created.
				if (wnd != null)
				{
					wnd.Destroy();
				}
			}
		}
	}
}

/*
 * Supervises helper processes: Start sizes the thread pool and initializes the embedded login
 * window, then Loop checks every 2000 ms until IsQuit is set, relaunching Monitor (only while the
 * monitoring marker file exists) and ConsoleWindow whenever either is not running.
 */
using CommonUtil;
using System.Diagnostics;
using NorneTia;

namespace Agent
{
	/// <summary>
	/// 処理クラスです。
	/// </summary>
	public static class Procedure
	{
		/// <summary>
		/// サービスが呼ばれているかを判定するフラグです。
		/// </summary>
		public static bool IsQuit = false;
		
		/// <summary>
		/// サービスを開始します。
		/// </summary>
		public static void Start()
		{
			ThreadUtil.SetThreadPool(50, 100);
			Util.InitEmbeddedLoginWindow();
		}
		
		/// <summary>
		/// サービスを終了します。
		/// </summary>
		public static void Terminate()
		{
		}

		/// <summary>
		/// サービスの処理ループ
		/// </summary>
		public static void Loop() {
			while (true) {
				// IsQuit is checked only once per pass, so after Watchdog sets it the loop may
				// still finish a HealthMonitor call and a full sleep before exiting.
				if (IsQuit) {
					break;
				}
				
				HealthMonitor();
				
				System.Threading.Thread.Sleep(2000);
			}
		}

		/// <summary>
		/// プロセスの生存監視
		/// </summary>
		private static void HealthMonitor()
		{
			//起動オプション/monitoringが指定された場合Monitorも起動
			if (FileUtil.ExistsFile(Const.UseMonitoringFile)) {

				//Monitorの起動
				if (!ProcessUtil.Exist(ProcessName.Monitor, ModuleName.Monitor)) {
					ProcessUtil.Start(ModuleName.Monitor, false, ProcessWindowStyle.Normal);
				}
			}

			//ConsoleWindowの起動(常時起動が必要)
			if (!ProcessUtil.Exist(ProcessName.ConsoleWindow, ModuleName.ConsoleWindow)) {
				ProcessUtil.Start(ModuleName.ConsoleWindow, false, ProcessWindowStyle.Minimized);
			}
		}
	}
}

/*
 * Entry point that records the command-line switches as marker files, uses MutexUtil to refuse a
 * second Agent instance, and starts a watchdog timer before blocking in Procedure.Loop. Watchdog
 * sets Procedure.IsQuit once Util.RunService returns false, which ends the loop.
 */
using System;
using System.Windows;
using System.Threading;
using CommonUtil;
using NorneTia;

namespace Agent
{
	/// <summary>
	/// 起動クラスです。
	/// </summary>
	static class Program
	{
		/// <summary>
		/// メイン関数です。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Mutex mutex = null;
			
			try {
				if (args.Length != 0) {
					if (args[0] == "/monitoring") {
						FileUtil.CreateFile(Const.UseMonitoringFile);
						FileUtil.CreateFile(Const.LoginMonitoringFile);
					} else {
						FileUtil.DeleteFile(Const.UseMonitoringFile);
					}
					
					// Only the second argument can enable info logging: "/infolog" passed alone is
					// read as args[0], so it deletes the monitoring marker, and because
					// args.Length is 1 the info-log marker is deleted too.
					if (args.Length == 2 && args[1] == "/infolog") {
						FileUtil.CreateFile(Const.WriteInfoLogFile);
					} else {
						FileUtil.DeleteFile(Const.WriteInfoLogFile);
					}
				}
				
				if (!MutexUtil.CanStartup(ref mutex, ProcessName.Agent)) {
					SystemLog.WriteWarning(ProcessName.Agent + "はすでに起動しています。");
					return;
				}
				
				new WatchdogTimer(1000, Watchdog).Start();
				
				Procedure.Start();
				Procedure.Loop();
			} catch (Exception ex) {
				SystemLog.WriteError("[Agent] " + ex.ToString());
				return;
			} finally {
				MutexUtil.Release(mutex);
				Procedure.Terminate();
			}
		}
		
		/// <summary>
		/// 細かい処理をまとめるやつ
		/// </summary>
		public static void Watchdog()
		{
			if (!Util.RunService()) {
				Procedure.IsQuit = true;
			}
		}
	}
}

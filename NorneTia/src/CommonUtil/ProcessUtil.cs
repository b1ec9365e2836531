using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using NorneTia;

namespace CommonUtil
{
	public static class ProcessUtil
	{
		/// <summary>
		/// 指定した名前のプロセスが存在するか
		/// </summary>
		public static bool Exist(string name)
		{
			return Process.GetProcessesByName(name).Length > 0;
		}

		/// <summary>
		/// 指定した名前で、指定した実行ファイルのプロセスが存在するか
		/// </summary>
		public static bool Exist(string name, string module)
		{
			// A process whose file cannot be read counts as a match, because IsModule defaults
			// unreadable to true.
			return Process.GetProcessesByName(name).Any(p => IsModule(p, module));
		}

		/// <summary>
		/// プロセスの実行ファイルが module か (読めない場合は unreadable を返す)
		/// </summary>
		public static bool IsModule(Process process, string module, bool unreadable = true)
		{
			try
			{
				return process.MainModule.FileName.CompareNoCase(module);
			}
			catch (Exception)
			{
				// 他のユーザーのプロセスなど、実行ファイルを読めない場合 (既定では名前で判定する)
				return unreadable;
			}
		}

		/// <summary>
		/// 指定した名前のサービスが実行中か
		/// </summary>
		public static bool ExistService(string serviceName)
		{
			try
			{
				// Only Running counts. A stopped or starting service gives false.
				return ServiceController.GetServices().Any(x => x.ServiceName == serviceName && x.Status == ServiceControllerStatus.Running);
			}
			catch (Exception)
			{
				// サービスマネージャーがない環境
				return false;
			}
		}

		public static bool Start(string module, bool waitForExit, ProcessWindowStyle style)
		{
			return Start(module, new string[0], waitForExit, style);
		}

		/// <summary>
		/// プログラムのフォルダーで起動する。引数はそれぞれ一つの引数として渡す
		/// </summary>
		public static bool Start(string module, string[] args, bool waitForExit, ProcessWindowStyle style = ProcessWindowStyle.Normal)
		{
			try
			{
				// Each argument is wrapped in quotes so that its spaces stay in one argument: { "a
				// b", "c" } gives "a b" "c".
				var info = new ProcessStartInfo(module, string.Join(" ", args.Select(x => "\"" + x + "\"")))
				{
					UseShellExecute = false,
					WindowStyle = style,
					WorkingDirectory = System.IO.Path.GetDirectoryName(module),
				};
				// Disposing the Process only frees the handle. The started program keeps running.
				using (Process process = Process.Start(info))
				{
					if (waitForExit)
					{
						process.WaitForExit();
					}
				}
				// True means the process started, and had exited if waited for. It never reflects
				// the exit code.
				return true;
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[ProcessUtil] Start : " + module + " " + ex.Message);
				return false;
			}
		}
	}

	/// <summary>
	/// 一定間隔でコールバックを呼ぶ (バックグラウンドスレッドなので、プログラムの終了を妨げない)
	/// </summary>
	public class WatchdogTimer
	{
		private readonly int _interval;
		private readonly Action _callback;

		public WatchdogTimer(int interval, Action callback)
		{
			_interval = interval;
			_callback = callback;
		}

		public void Start()
		{
			// Every call starts another thread, so calling Start twice runs the callback twice per
			// interval.
			new Thread(Run) { IsBackground = true }.Start();
		}

		private void Run()
		{
			while (true)
			{
				// The thread sleeps first, so the first call comes one interval (ms) after Start.
				Thread.Sleep(_interval);
				try
				{
					// An exception is logged and the loop goes on, so the timer never stops.
					_callback();
				}
				catch (Exception ex)
				{
					SystemLog.WriteError("[WatchdogTimer] " + ex.Message);
				}
			}
		}
	}
}

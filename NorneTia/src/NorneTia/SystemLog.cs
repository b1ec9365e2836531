using System;
using System.Diagnostics;
using IO = System.IO;

namespace NorneTia
{
	/// <summary>
	/// ログ出力 (Directory.ProcessLog の日付ごとのファイル)
	/// </summary>
	public static class SystemLog
	{
		/// <summary>
		/// One lock serializes writes within this process. Other processes reach the same file
		/// through FileShare.ReadWrite.
		/// </summary>
		private static readonly object _lock = new object();

		public static void Write(string message)
		{
			Output("INFO", message);
		}

		public static void Write(string format, params object[] args)
		{
			// A malformed format string throws here, outside Output's try, so the exception
			// reaches the caller.
			Write(string.Format(format, args));
		}

		/// <summary>
		/// Const.WriteInfoLogFile が存在する間だけ書き込む
		/// </summary>
		public static void WriteInfo(string message)
		{
			// The flag file is checked on every call, so creating or deleting it takes effect at
			// once.
			if (IO.File.Exists(Const.WriteInfoLogFile))
			{
				Output("DEBUG", message);
			}
		}

		public static void WriteInfo(string format, params object[] args)
		{
			WriteInfo(string.Format(format, args));
		}

		public static void WriteWarning(string message)
		{
			Output("WARN", message);
		}

		public static void WriteWarning(string format, params object[] args)
		{
			WriteWarning(string.Format(format, args));
		}

		public static void WriteError(string message)
		{
			Output("ERROR", message);
		}

		public static void WriteError(string format, params object[] args)
		{
			WriteError(string.Format(format, args));
		}

		/// <summary>
		/// ログファイルとイベントログに書き込む
		/// </summary>
		public static void WriteEventLog(string message)
		{
			Write(message);
			try
			{
				// This throws when the event source cannot be used or created without rights. The
				// message is then only in the file.
				EventLog.WriteEntry(Const.ServiceName, message, EventLogEntryType.Information);
			}
			catch (Exception)
			{
				// イベントログに書けない環境では、ログファイルのみ
			}
		}

		/// <summary>
		/// Failures are swallowed, so logging never throws.
		/// </summary>
		private static void Output(string level, string message)
		{
			try
			{
				lock (_lock)
				{
					IO.Directory.CreateDirectory(Directory.ProcessLog);
					// There is one file per local date, such as 20240305.log. The name is built at
					// each write, so lines after midnight go to the next file.
					string file = IO.Path.Combine(Directory.ProcessLog, DateTime.Now.ToString("yyyyMMdd") + ".log");
					using (var stream = new IO.FileStream(file, IO.FileMode.Append, IO.FileAccess.Write, IO.FileShare.ReadWrite))
					using (var writer = new IO.StreamWriter(stream))
					{
						// Example line: "2024/03/05 13:00:00.000 [ERROR] 1234 message", where 1234
						// is the process id.
						writer.WriteLine("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2} {3}", DateTime.Now, level, Process.GetCurrentProcess().Id, message);
					}
				}
			}
			catch (Exception)
			{
				// ログの失敗で処理を止めない
			}
		}
	}
}

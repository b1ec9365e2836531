using System;
using System.IO;
using System.IO.Pipes;
using CommonUtil;
using NorneTia;

namespace Brite
{
	/// <summary>
	/// サービスのパイプ "BriteRuntimeService2" へコマンドを送る。
	/// 一つの要求は一行、応答は終わりまで読む ("0 ..." 成功、負の数 失敗、"1 ..." ファイル認証)
	/// </summary>
	public static class BriteCommand
	{
		public const string PipeName = "BriteRuntimeService2";

		/// <summary>接続のタイムアウト (ms)</summary>
		public const int ConnectTimeout = 5000;

		internal static string WinUser => Environment.UserName;

		/// <summary>
		/// 一行を送り、応答を返す (接続できない場合は null)
		/// </summary>
		internal static string Send(string command)
		{
			try
			{
				using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
				{
					pipe.Connect(ConnectTimeout);
					// The writer is only flushed, not disposed, since disposing a StreamWriter
					// closes the pipe before the answer is read.
					var writer = new StreamWriter(pipe);
					writer.WriteLine(command);
					writer.Flush();
					// ReadToEnd returns only when the service closes its end, so the whole answer
					// arrives in one read.
					return new StreamReader(pipe).ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				// Only the command word is logged, never its arguments.
				SystemLog.WriteError("[BriteCommand] " + command.Split(' ')[0] + " : " + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// 応答の先頭の数値 (応答がない場合は -1)
		/// </summary>
		internal static int Status(string response)
		{
			// Example: "0 abc" gives 0 and "-1" gives -1.
			return response.IsEmpty() ? -1 : response.Split(' ')[0].ToInt(-1);
		}

		/// <summary>
		/// 成功した応答の二語目 (失敗時は null)
		/// </summary>
		internal static string Data(string response)
		{
			if (Status(response) != 0)
			{
				return null;
			}
			int pos = response.IndexOf(' ');
			// Everything after the first space is returned, spaces included: "0 a b" gives "a b",
			// and a bare "0" gives "".
			return pos < 0 ? string.Empty : response.Substring(pos + 1);
		}

		/// <summary>
		/// セッション一覧の XML (失敗時は "")
		/// </summary>
		public static string ListSessions()
		{
			string data = Data(Send("LIST " + WinUser));
			return data == null ? string.Empty : FileUtil.Decryption(data);
		}

		/// <summary>
		/// セッションの XML (失敗時は null)
		/// </summary>
		public static string GetSession(string devKey, string appId)
		{
			string data = Data(Send(string.Format("GET {0} {1} {2}", devKey, appId, WinUser)));
			return data == null ? null : FileUtil.Decryption(data);
		}

		public static bool HasSessions(bool validOnly)
		{
			// True only when the data is exactly "1". A failed call gives null and so false.
			return Data(Send(string.Format("ANY {0} {1}", validOnly ? 1 : 0, WinUser))) == "1";
		}

		public static bool PingToApi(bool flag, string url)
		{
			// A bool is formatted as "True" or "False".
			return Status(Send(string.Format("Ping {0} {1}", flag, url))) == 0;
		}

		public static bool DeleteSession(string devKey, string appId)
		{
			return Status(Send(string.Format("DeleteSession {0} {1} {2}", devKey, appId, WinUser))) == 0;
		}
	}
}

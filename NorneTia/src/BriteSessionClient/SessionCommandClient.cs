using Brite;
using NorneTia;

namespace BriteSessionClient
{
	/// <summary>
	/// セッションのログアウト・削除をサービスへ依頼する
	/// </summary>
	public static class SessionCommandClient
	{
		/// <summary>
		/// 貸出中のセッションはネットワークへ戻してからログアウトする。ログアウトできたかを返す
		/// </summary>
		public static bool SwitchAndLogout(Session session)
		{
			// A borrowed license is switched back first. If that step fails, the session is not
			// logged out.
			if (session.isBorrowLicense() && BriteCommand.Status(BriteCommand.Send("SWLICNIC " + session.Token)) != 0)
			{
				return false;
			}
			// Any non-negative status counts, so the "1 ..." file-auth answer is a successful
			// logout too.
			return BriteCommand.Status(BriteCommand.Send(string.Format("Logout {0} {1}", session.Token, ProcessName.ConsoleWindow))) >= 0;
		}

		/// <summary>
		/// ログアウトしてセッションを削除する
		/// </summary>
		public static void ClearSession(Session session)
		{
			// The result is ignored, so the session is deleted even when logout failed.
			SwitchAndLogout(session);
			BriteCommand.DeleteSession(session.DevKey, session.AppId);
		}

		public static void ClearAllSessions()
		{
			// Each of these loops asks the service for a fresh list.
			foreach (Session session in SessionList.Parse(BriteCommand.ListSessions()).Items)
			{
				ClearSession(session);
			}
		}

		/// <summary>
		/// すべてログアウトする (セッションのファイルは残す)
		/// </summary>
		public static void LogoutAll()
		{
			foreach (Session session in SessionList.Parse(BriteCommand.ListSessions()).Items)
			{
				SwitchAndLogout(session);
			}
		}

		/// <summary>
		/// 監視アプリケーションのセッションをすべてログアウトする
		/// </summary>
		public static void LogoutAllWatcherSessions()
		{
			foreach (Session session in SessionList.Parse(BriteCommand.ListSessions()).Items)
			{
				if (session.AppName == Const.WatcherApplicationName)
				{
					SwitchAndLogout(session);
				}
			}
		}

		/// <summary>
		/// 認証ファイルの内容 (失敗時は "")
		/// </summary>
		public static string ExportAuthFile(string devKey, string appId)
		{
			return BriteCommand.Data(BriteCommand.Send(string.Format("ExportSession {0} {1} {2}", devKey, appId, BriteCommand.WinUser))) ?? string.Empty;
		}
	}
}

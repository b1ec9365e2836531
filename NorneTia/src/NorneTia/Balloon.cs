using System;
using IO = System.IO;

namespace NorneTia
{
	/// <summary>
	/// 認証成功のバルーン表示要求ファイル (コンソールのタイマーが読み込んで削除する)
	/// </summary>
	public static class Balloon
	{
		public static void SetBalloonInfo(string devKey, string appId)
		{
			try
			{
				CommonUtil.FileUtil.CreateDirectory(Const.BriteBalloonDir);
				// The GUID makes each request its own file, so requests never overwrite each
				// other.
				string file = IO.Path.Combine(Const.BriteBalloonDir, Const.BriteBalloonFileNamePrefix + Guid.NewGuid().ToString("N"));
				IO.File.WriteAllLines(file, new[] { devKey, appId });
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[Balloon] SetBalloonInfo : " + ex.Message);
			}
		}

		/// <summary>
		/// { devKey, appId } を返す
		/// </summary>
		public static string[] GetAppInfo(string file)
		{
			// Missing lines stay "", and an unreadable file gives two empty strings rather than
			// null.
			string[] info = { string.Empty, string.Empty };
			try
			{
				string[] lines = IO.File.ReadAllLines(file);
				// Lines after the second are ignored.
				for (int i = 0; i < info.Length && i < lines.Length; i++)
				{
					info[i] = lines[i];
				}
			}
			catch (Exception ex)
			{
				SystemLog.WriteError("[Balloon] GetAppInfo : " + ex.Message);
			}
			return info;
		}
	}
}

/*
 * Helpers used across the program: creating the fixed working directories that session files are
 * written into, probing a server over HTTP, checking that the service exists, and seeding a
 * shared-memory entry with the login window module name.
 */
using System;
using System.Net;
using Microsoft.Win32;
using System.Threading;

namespace NorneTia
{
	public static class Util
	{
		public static void CreateAppDirectory()
		{
			CommonUtil.FileUtil.CreateDirectory(NorneTia.Directory.Session);
			CommonUtil.FileUtil.CreateDirectory(NorneTia.Directory.Agent);
			CommonUtil.FileUtil.CreateDirectory(NorneTia.Directory.Console);
			CommonUtil.FileUtil.CreateDirectory(NorneTia.Directory.ProcessLog);
		}

		public static bool ExistServer(string serverURL, int timeout = 1000)
		{
			bool ret = false;

			try
			{
				var req = HttpWebRequest.Create(serverURL);
				// Timeout is in milliseconds. Only a 200 response returns true; other success
				// codes fall through to false, and any exception, including those GetResponse
				// raises for error statuses or timeouts, also gives false.
				req.Timeout = timeout;
				// 応答は閉じて、接続をプールに戻す
				using (var res = (HttpWebResponse)req.GetResponse())
				{
					if (res.StatusCode == HttpStatusCode.OK)
					{
						return true;
					}
				}
			}
			catch
			{
				ret = false;
			}

			return ret;
		}

		public static bool RunService()
		{
			return CommonUtil.ProcessUtil.ExistService(Const.ServiceName);
		}

		public static void InitEmbeddedLoginWindow()
		{
			// The entry is created and written only once. If it already exists, its contents are
			// left as they are.
			if (!CommonUtil.ShareMemory.Exist(Const.EmbeddedLoginWindow))
			{
				CommonUtil.ShareMemory.Create(Const.EmbeddedLoginWindow, 5120);
				CommonUtil.ShareMemory.WriteString(Const.EmbeddedLoginWindow, ModuleName.LoginWindow);
			}
		}
	}
}

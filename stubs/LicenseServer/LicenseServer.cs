// Stand-in for the licence server that IxriTro.WebApi talks to, on loopback. GET .../common/ping
// answers 200; every other request (auth/token, token, token/type, applications...) is refused
// with 401. It always refuses: nothing makes it grant a licence.
using System;
using System.Net;
using System.Threading;
using CommonUtil;
using NorneTia;

namespace LicenseServer
{
	public class LicenseServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();

		/// <summary>
		/// url (e.g. http://127.0.0.1:18080) で待ち受ける
		/// </summary>
		public LicenseServer(string url)
		{
			_listener.Prefixes.Add(url.TrimEnd('/') + "/");
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			while (_listener.IsListening)
			{
				try
				{
					HttpListenerContext context = _listener.GetContext();
					bool ping = context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath.EndsWith("/common/ping");
					context.Response.StatusCode = ping ? 200 : 401;
					context.Response.Close();
				}
				catch (Exception)
				{
					// 停止時
				}
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}

		/// <summary>
		/// 引数の URL、なければ ini の Location で待ち受ける
		/// </summary>
		public static void Main(string[] args)
		{
			string url = args.Length > 0 ? args[0] : new IniFile(Const.ConfigFile).GetValue(Const.SecSystem, Const.KeyLocation);
			using (new LicenseServer(url))
			{
				Console.WriteLine("Listening on " + url);
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}

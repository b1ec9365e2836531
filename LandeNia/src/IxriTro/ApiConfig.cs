/*
 * Loads connection, timer and authentication settings from the configuration INI file into static
 * properties, then hands the server settings to WebApi. Initialize runs four steps in order.
 * InitServer must come before InitPribedexCore, because InitPribedexCore passes ServerAddress,
 * ServerTimeout and MaximumConnection to WebApi.Setup. InitTimer and InitAuthMethod only fill
 * their own properties. Until the matching Init method runs, each property keeps its initializer
 * value.
 */
using System;
using CommonUtil;
using NorneTia;

namespace IxriTro
{
	public static class ApiConfig
	{
		#region Web API
		public static string RestPath
		{
			get {
				// An empty path makes the WebApi base URL ServerAddress on its own.
				return "";
			}
		}
		#endregion
		
		public static void Initialize()
		{
			InitServer();
			InitTimer();
			InitPribedexCore();
			InitAuthMethod();
		}

		/// <summary>
		/// Server情報を読み込む
		/// </summary>
		public static void InitServer()
		{
			IniFile ini = new IniFile(Const.ConfigFile, null, true);
			ServerAddress = ini.GetValue(Const.SecSystem, Const.KeyLocation, string.Empty);
			// GetValue takes and returns decimal defaults here, so each number is cast to int,
			// e.g. 5000m becomes 5000.
			ServerTimeout = (int)ini.GetValue(Const.SecSystem, Const.KeyServerTimeout, 5000m);
			MaximumConnection = (int)ini.GetValue(Const.SecSystem, Const.KeyMaximumConnection, 10m);
		}

		/// <summary>
		/// Timer情報を読み込む
		/// </summary>
		public static void InitTimer()
		{
			IniFile ini = new IniFile(Const.ConfigFile, null, true);
			Interval = (int)ini.GetValue(Const.SecSystem, Const.KeyInterval, 5000m);
			WindowUpdateTimer = (int)ini.GetValue(Const.SecSystem, Const.KeyWindowUpdateTimer, 1000m);
		}
		
		public static void InitPribedexCore()
		{
			// WebApi.Setup acts only on its first call, so this must run before any other WebApi
			// method or these values are ignored.
			WebApi.Setup(ServerAddress + RestPath, ServerTimeout, MaximumConnection);
		}

		public static void InitAuthMethod()
		{
			IniFile file = new IniFile(Const.ConfigFile, null, true);

			// Enum.ToObject does not validate, so an integer with no matching FileAuthType member
			// still yields a value.
			int _auth = (int)file.GetValue(Const.SecSystem, Const.KeyFileAuth, 0m);
			FileAuth = (FileAuthType)Enum.ToObject(typeof(FileAuthType), _auth);
		}

		#region プロパティ
		/// <summary>
		/// サーバーのアドレス
		/// </summary>
		public static string ServerAddress { get; set; } = "http://203.0.113.10:8080";
		/// <summary>
		/// サーバーの接続可能タイムアウト
		/// </summary>
		public static int ServerTimeout { get; set; } = 5000;

		/// <summary>
		/// 最大コネクション数の制限
		/// </summary>
		public static int MaximumConnection { get; set; } = 10;

		/// <summary>
		/// インターバル
		/// </summary>
		public static int Interval { get; set; } = 5000;

		/// <summary>
		/// コンソールの表示更新間隔
		/// </summary>
		public static int WindowUpdateTimer { get; set; } = 1000;
		
		/// <summary>
		/// 認証方式
		/// </summary>
		public static FileAuthType FileAuth { get; set; } = FileAuthType.None;
		#endregion
	}
}

using System;
using IO = System.IO;

namespace NorneTia
{
	/// <summary>
	/// 定数
	/// </summary>
	public static class Const
	{
		/// <summary>サービス名 (Util.RunService が探す名前)</summary>
		public const string ServiceName = "BriteRuntime2";

		/// <summary>サービスの多重起動防止用 Mutex 名</summary>
		public const string ApplicationName = "BriteRuntimeService2";

		/// <summary>監視アプリケーション (伝送エンジン) の名前</summary>
		public const string WatcherApplicationName = "B-rite Watcher";

		/// <summary>ログインウィンドウの共有メモリ名</summary>
		public const string EmbeddedLoginWindow = "EmbeddedLoginWindow";

		/// <summary>バージョン</summary>
		public static string SystemVersion => typeof(Const).Assembly.GetName().Version.ToString();

		/// <summary>著作権表示</summary>
		public static string Copyright => ((System.Reflection.AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(typeof(Const).Assembly, typeof(System.Reflection.AssemblyCopyrightAttribute)))?.Copyright ?? string.Empty;

		/// <summary>ショートカットのアイコン</summary>
		public static string IconFile => ModuleName.Agent;

		//----- 設定ファイル (プログラムと同じフォルダーの ini)
		public static string ConfigFile => IO.Path.Combine(Directory.Root, "BriteRuntime2.ini");
		/// <summary>
		/// These are the texts written in the ini, so renaming one stops existing files from being
		/// read.
		/// </summary>
		public const string SecSystem = "System";
		public const string KeyLocation = "Location";
		public const string KeyServerTimeout = "ServerTimeout";
		public const string KeyMaximumConnection = "MaximumConnection";
		public const string KeyInterval = "Interval";
		public const string KeyWindowUpdateTimer = "WindowUpdateTimer";
		public const string KeyFileAuth = "FileAuth";
		public const string LicenseManagerUrl = "LicenseManagerUrl";

		//----- フラグファイル
		/// <summary>Agent の /monitoring で作成、HealthMonitor が参照</summary>
		public static string UseMonitoringFile => IO.Path.Combine(Directory.Agent, "UseMonitoring");
		/// <summary>Agent の /monitoring で作成</summary>
		public static string LoginMonitoringFile => IO.Path.Combine(Directory.Agent, "LoginMonitoring");
		/// <summary>Agent の /infolog で作成、存在する間だけ SystemLog.WriteInfo が書き込む</summary>
		public static string WriteInfoLogFile => IO.Path.Combine(Directory.Agent, "WriteInfoLog");
		/// <summary>二つ目のコンソールが作成し、一つ目のコンソールがダイアログを表示する</summary>
		public static string ConsoleDialogShow => IO.Path.Combine(Directory.Console, "ConsoleDialogShow");

		//----- バルーン表示要求ファイル
		public static string BriteBalloonDir => Directory.Console;
		/// <summary>
		/// Balloon requests in Directory.Console are told apart from other files there, such as
		/// ConsoleDialogShow, by this prefix. An example name is "BriteBalloon_" followed by 32 hex
		/// digits.
		/// </summary>
		public const string BriteBalloonFileNamePrefix = "BriteBalloon_";
	}

	/// <summary>
	/// フォルダー
	/// </summary>
	public static class Directory
	{
		/// <summary>プログラムのフォルダー (全プログラムと NorneTia.dll が同じフォルダーにある)</summary>
		public static string Root => IO.Path.GetDirectoryName(typeof(Directory).Assembly.Location);
		/// <summary>
		/// CommonApplicationData is shared by all users, so sessions, logs and flag files are
		/// machine-wide.
		/// </summary>
		public static string ApplicationData => IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pribedex2");
		public static string Session => IO.Path.Combine(ApplicationData, "Session");
		public static string Agent => IO.Path.Combine(ApplicationData, "Agent");
		public static string Console => IO.Path.Combine(ApplicationData, "Console");
		public static string ProcessLog => IO.Path.Combine(ApplicationData, "Log");
		/// <summary>
		/// This is the all-users Startup folder.
		/// </summary>
		public static string Startup => Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
	}

	/// <summary>
	/// プロセス名 (ModuleName のファイル名から .exe を除いたもの)
	/// </summary>
	public static class ProcessName
	{
		/// <summary>
		/// Each name must equal the exe name without ".exe". Process lookups and ModuleName both
		/// build on it.
		/// </summary>
		public const string Agent = "Agent";
		/// <summary>
		/// This value is also sent as the process name in the Logout command.
		/// </summary>
		public const string ConsoleWindow = "PribedexConsole2";
		public const string Monitor = "PribedexWatcher";
	}

	/// <summary>
	/// プログラムのパス
	/// </summary>
	public static class ModuleName
	{
		/// <summary>
		/// The service exe name is fixed here and is not built from ProcessName.
		/// </summary>
		public static string Service => IO.Path.Combine(Directory.Root, "LandeNia.exe");
		public static string Agent => IO.Path.Combine(Directory.Root, ProcessName.Agent + ".exe");
		public static string ConsoleWindow => IO.Path.Combine(Directory.Root, ProcessName.ConsoleWindow + ".exe");
		public static string Monitor => IO.Path.Combine(Directory.Root, ProcessName.Monitor + ".exe");
		public static string EchoWindow => IO.Path.Combine(Directory.Root, "EchoWindow.exe");
		public static string LoginWindow => IO.Path.Combine(Directory.Root, "LoginWindow.exe");
	}

	/// <summary>
	/// ライセンスの種類 (2:ネットワーク、1:スタンドアロン)
	/// </summary>
	public enum LicenseType
	{
		Invalid = -1,
		None = 0,
		Standalone = 1,
		Network = 2,
		Permanent = 3,
		SSO_NETWORK = 4,
	}

	/// <summary>
	/// 認証方式
	/// </summary>
	public enum FileAuthType
	{
		None = 0,
		Api = 1,
		File = 2,
	}
}

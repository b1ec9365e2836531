using System.Collections.Generic;

namespace IxriTro
{
	/// <summary>
	/// WebAPI 監視対象のアプリケーション　一覧の結果
	/// </summary>
	public class ResultGetMonitoredApplicationList
	{
		/// <summary>
		/// ApiStatus 値
		/// </summary>
		public ApiStatus Status { get; set; } = ApiStatus.Failed;
		
		/// <summary>
		/// アプリケーション情報
		/// </summary>
		public List<ResultMonitoredApplication> MonitoredApplications = new List<ResultMonitoredApplication>();
	}
	
	/// <summary>
	/// WebAPI 監視対象のアプリケーション　アプリケーション
	/// </summary>
	public class ResultMonitoredApplication
	{
		/// <summary>
		/// アプリケーションID
		/// </summary>
		public string ApplicationID { get; set; }
		/// <summary>
		/// アプリケーションの名前
		/// </summary>
		public string ApplicationName { get; set; }
		/// <summary>
		/// アプリケーションの有効期限
		/// </summary>
		public string Subscription { get; set; }
		/// <summary>
		/// アプリケーションの対象開発者キー
		/// </summary>
		public string DeveloperKey { get; set; }
		
		/// <summary>
		/// アプリケーションの対象プロセス名
		/// </summary>
		public string ProcessName { get; set; }
		
		/// <summary>
		/// アプリケーションの実行ファイルパス情報
		/// </summary>
		public string ExecPath { get; set; }
	}
}

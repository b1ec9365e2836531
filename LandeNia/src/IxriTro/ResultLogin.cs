namespace IxriTro
{
	/// <summary>
	/// WebAPIログインポスト結果
	/// </summary>
	public class ResultLogin
	{
		/// <summary>
		/// ApiStatus 値
		/// </summary>
		public ApiStatus Status { get; set; } = ApiStatus.Failed;
		
		/// <summary>
		/// token 値
		/// </summary>
		public string Token { get; set; } = string.Empty;
		
		/// <summary>
		/// ライセンスの発行状況 値
		/// </summary>
		public bool CanStandalone { get; set; } = false;
		
		/// <summary>
		/// アプリケーションの名前
		/// </summary>
		public string ApplicationName { get; set; } = "";
		
		/// <summary>
		/// 体験版アカウントかどうかを表す。
		/// </summary>
		public bool TrialFlag { get; set; } = false;
	}
}

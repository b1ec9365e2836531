using System;
using NorneTia;

namespace IxriTro
{
	/// <summary>
	/// WebAPI　認証の結果
	/// </summary>
	public class ResultLoginStatus
	{
		/// <summary>
		/// ApiStatus 値
		/// </summary>
		public ApiStatus Status { get; set; } = ApiStatus.Failed;
		
		/// <summary>
		/// ライセンスの種類 値　(2:ネットワーク、1:スタンドアロン)
		/// </summary>
		public LicenseType LicenseMode { get; set; }
		
		/// <summary>
		/// 有効期限日 ※ネットワークの場合
		/// </summary>
		public DateTime TermDate { get; set; }
		
		/// <summary>
		/// 使用期限日 ※スタンドアロンの場合
		/// </summary>
		public DateTime ExpireDate { get; set; }
		
		/// <summary>
		/// 体験版アカウントかどうかを表す。
		/// </summary>
		public bool TrialFlag { get; set; } = false;
	}
}

using System;

namespace IxriTro
{
	/// <summary>
	/// WebAPI ライセンスモード切替の結果
	/// </summary>
	public class ResultLicenseMode
	{
		/// <summary>
		/// ApiStatus 値
		/// </summary>
		public ApiStatus Status { get; set; } = ApiStatus.Failed;
		
		/// <summary>
		/// 期限 (ネットワークの場合は有効期限 / スタンドアロンの場合は使用期限)
		/// </summary>
		public DateTime TermTimestamp { get; set; }
		
		/// <summary>
		/// ライセンスの切替日時
		/// </summary>
		public DateTime LicenseChangeTimestamp { get; set; }
	}
}

using System;
using System.Text;

namespace CommonUtil
{
	public static class StringExtensions
	{
		/// <summary>
		/// null または空文字
		/// </summary>
		public static bool IsEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}

		/// <summary>
		/// 大文字小文字を区別せずに比較する
		/// </summary>
		public static bool CompareNoCase(this string str, string other)
		{
			return string.Equals(str, other, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// 整数へ変換する (失敗時は def)
		/// </summary>
		public static int ToInt(this string str, int def)
		{
			int result;
			return int.TryParse(str, out result) ? result : def;
		}

		/// <summary>
		/// 論理値へ変換する (失敗時は def)
		/// </summary>
		public static bool ToBool(this string str, bool def)
		{
			bool result;
			return bool.TryParse(str, out result) ? result : def;
		}

		/// <summary>
		/// UTF-16 のバイト配列へ変換する
		/// </summary>
		public static byte[] ToUTF16Array(this string str)
		{
			return Encoding.Unicode.GetBytes(str);
		}
	}
}

/*
 * Converts strings to int, bool and DateTime with fixed fallback values instead of throwing, and
 * formats a DateTime as a date-only XML timestamp. Empty or failed date input always yields the
 * same minimum date, which is built in the code.
 */
using System;

namespace CommonUtil
{
	/// <summary>
	/// ParseUtil
	/// </summary>
	public static class ParseUtil
	{
        /// <summary>
        /// 文字列から整数値への変換
        /// </summary>
        public static int StrToInt(string str)
        {
            // Delegates to StringExtensions.ToInt and passes 0 as the default argument.
            return StringExtensions.ToInt(str, 0);
        }

        /// <summary>
        /// 文字列から論理値への変換
        /// </summary>
        public static bool StrToBool(string str)
        {
            return StringExtensions.ToBool(str, false);
        }

        /// <summary>
        /// 文字列から日付型への変換
        /// </summary>
        public static DateTime StrToDateTime(string str)
        {
            // Empty input and any DateTime.Parse failure return the same minimum date, so callers
            // can't tell a missing value from a malformed one.
            if (StringExtensions.IsEmpty(str))
            {
                return new DateTime(1900, 1, 1);
            }
            try
            {
                return 	DateTime.Parse(str);
            }
            catch
            {
				return new DateTime(1900, 1, 1);
            }
        }

        /// <summary>
        /// 文字列から日付型への変換
        /// </summary>
		/// <remarks>
		/// 2001-02-17T12:20:01+09:00 から DateTime型への変換
		/// </remarks>
        public static DateTime ParseDateTimeStr(string strDate)
        {
            DateTime minDate = new DateTime(1900, 1, 1);

            if (StringExtensions.IsEmpty(strDate))
            {
                return minDate;
            }
            // At least ten characters are needed for the fixed slices below: year from offsets
            // 0–3, month from 5–6 and day from 8–9. Separators and anything after them, such as
            // the time and offset, are ignored.
            if (strDate.Length < 10)
            {
                return minDate;
            }
            //計算になるように変換
            int year = StringExtensions.ToInt(strDate.Substring(0, 4), 0);
            // A slice that isn't numeric becomes 0 through the ToInt default.
            int month = StringExtensions.ToInt(strDate.Substring(5, 2), 0);
            int day = StringExtensions.ToInt(strDate.Substring(8, 2), 0);
            return new DateTime(year, month, day);
        }
		
		/// <summary>
		/// dateをXMLの規定形式で返す
		/// </summary>
		public static string DateTimeToStr(DateTime date)
		{
			// Pads each part to a fixed width, so year 5 becomes "0005" and month 3 becomes "03".
			// The time and the +09:00 offset are always constant, so the time of day in date is
			// dropped.
			string yearStr = date.Year.ToString("0000");
			string monthStr = date.Month.ToString("00");
			string dayStr = date.Day.ToString("00");
			//規定形式
			return yearStr + "-" + monthStr + "-" + dayStr + "T00:00:00+09:00";
		}
    }
}

/*
 * Provides license operations for standalone mode without contacting any server. Ping, Login and
 * CanStandalone always succeed, Logout always returns false, and SetCompany and SwitchLicenseMode
 * always throw InvalidOperationException. GetLoginStatus is the one call that reads state: it
 * looks the token up among SessionService's live sessions.
 */
using System;
using IO = System.IO;
using IxriTro;
using NorneTia;
using CommonUtil;

namespace LandeNia.Component
{
    /// <summary>
    /// スタンドアロンに使用する親クラス。
    /// ネットワークの有効登録を行っていないとき、スタンドアロンで起動する
    /// </summary>
    public class StandaloneAPI
    {
        private const string MsgException = "スタンドアロンの時は、このメソッドを使用してはいけません";

        public static bool Ping()
        {
            return true;
        }

        /// <summary>
        /// 常に成功した認証結果を返す
        /// </summary>
        public static ResultLogin Login(string devKey, string appId, string udid, string user, string password)
        {
            // The arguments are ignored; only CanStandalone and Status are set on the result.
            return new ResultLogin { CanStandalone = true, Status = ApiStatus.Succeed };
        }

        /// <summary>
        /// スタンドアロンの時はこの処理を使用してはいけない
        /// </summary>
        public static bool SetCompany(string token, int companyId)
        {
            throw new InvalidOperationException(MsgException);
        }

        public static bool Logout(string token)
        {
            return false;
        }

        /// <summary>
        /// スタンドアロンの時はこの処理を使用してはいけない
        /// </summary>
        public static ResultLicenseMode SwitchLicenseMode(string token, LicenseType mode, DateTime? requestTermTimestamp)
        {
            throw new InvalidOperationException(MsgException);
        }

        /// <summary>
        /// トークンが示すアプリが普通のユーザーが使う事が可能かを取得する
        /// </summary>
        public static bool CanStandalone(string token)
        {
            return true;
        }

        /// <summary>
        /// 有効期限のステータスを取得する
        /// </summary>
        public static ResultLoginStatus GetLoginStatus(string token)
        {
            // A known token succeeds unless its ExpireDate is later than its TermDate, which gives
            // Failed while still returning both dates. An unknown token gives Failed with both
            // dates fixed at the start of 1900. LicenseMode is Standalone either way.
            ResultLoginStatus ret = new ResultLoginStatus();

            Session ss = SessionService.GetSession(token);
            if (ss != null)
            {
                ret.Status = ApiStatus.Succeed;
                ret.LicenseMode = LicenseType.Standalone;
                ret.ExpireDate = ss.ExpireDate;
                ret.TermDate = ss.TermDate;
                if (ret.ExpireDate > ret.TermDate)
                {
                    ret.Status = ApiStatus.Failed;
                }

            }
            else
            {
                ret.Status = ApiStatus.Failed;
                ret.LicenseMode = LicenseType.Standalone;

                ret.ExpireDate = new DateTime(1900, 1, 1);
                ret.TermDate = new DateTime(1900, 1, 1);
            }
            return ret;
        }
    }
}

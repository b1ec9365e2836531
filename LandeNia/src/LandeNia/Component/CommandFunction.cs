/*
 * Manages license logins, sessions and session hand-over, sending each request either to
 * StandaloneAPI or to WebApi according to the LicenseType given to the constructor. Login
 * authenticates the user, reads the license status, and on success builds a Session that
 * SessionService then keeps. Later calls such as Logout, SwitchLicenseMode and GetLoginStatus look
 * up that Session by token. For trial licenses, Login also keeps a term date in the registry and
 * lets it only shorten the term the server reports. ExportSession turns a session into a string
 * and removes it, and ImportSession checks such a string and registers it as a new session.
 */
using System;
using System.Collections.Generic;

using IxriTro;
using NorneTia;
using CommonUtil;

namespace LandeNia.Component
{
    /// <summary>
    /// ライセンス認証コマンドの処理クラス。
    /// 運用モードに応じてスタンドアロン処理とサーバー通信処理を切り替える。
    /// </summary>
    public class CommandFunction
    {
        #region Property

        /// <summary>
        /// ライセンスの運用モードを保持
        /// </summary>
        public LicenseType LicenseType { get; set; }

        #endregion

        /// <summary>
        /// Base date for the trial term values in the registry: each stored value is a count of
        /// seconds after TermBaseDT. A server term date earlier than this is logged as illegal and
        /// never stored.
        /// </summary>
        private DateTime TermBaseDT = new DateTime(2018, 2, 9);

        #region コンストラクタ
        public CommandFunction(LicenseType mode)
        {
            LicenseType = mode;
        }
        #endregion


        #region メソッド

        /// <summary>
        /// サーバー生存確認
        /// </summary>
        /// <param name="serverUrl"></param>
        /// <returns></returns>
        public bool Ping(string serverUrl)
        {
            bool ret = false;
            // Only Standalone and Network are dispatched. Any other LicenseType returns false
            // without contacting anything.
            switch (LicenseType)
            {
                case LicenseType.Standalone:
                    ret = StandaloneAPI.Ping();
                    break;

                case LicenseType.Network:
                    ret = WebApi.Ping(serverUrl);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// PongSessionStatesのPingを修正して、毎回サーバーに確認に行かないようにする
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public Boolean PingSession(String token)
        {
            // Returns the Ping flag held in the cached session instead of asking the server.
            // GetPingFromSession is the variant that answers true when no session exists for the
            // token.
            return SessionService.GetSession(token).Ping;        
        }

        /// <summary>
        /// ログイン
        /// </summary>
        /// <param name="devKey"></param>
        /// <param name="appId"></param>
        /// <param name="udid"></param>
        /// <returns></returns>
        public ResultLogin Login(string devKey, string appId, string udid, string user, string password,
            List<Boolean> theEndOfProcList, List<String> procNameList,
            Boolean isNetwork, string winUser, string serverUrl)
        {
            // ログイン
            ResultLogin resultLogin = new ResultLogin();
            SystemLog.WriteInfo(String.Format("[Command Function] Login() 1: {0}", LicenseType));
            // Indexes both lists with the same i, so procNameList must be at least as long as
            // theEndOfProcList.
            for (int i = 0; i < theEndOfProcList.Count; i++)
            {
                SystemLog.WriteInfo(String.Format("[Command Function] Login() 1-1: {0} {1}", theEndOfProcList[i], procNameList[i]));
            }
            switch (LicenseType)
            {
                case LicenseType.Standalone:

                    SystemLog.WriteInfo("[Command Function] Login() 3: ");

                    resultLogin = StandaloneAPI.Login(devKey, appId, udid, user, password);
                    break;

                case LicenseType.Network:

                    SystemLog.WriteInfo(String.Format("[Command Function] Login() 2: {0} {1} {2}", isNetwork, winUser, udid));

                    resultLogin = WebApi.Login(devKey, appId, udid, user, password, serverUrl, true, isNetwork);
                    break;
            }

            // 成功
            if (resultLogin.Status == ApiStatus.Succeed)
            {
                // ログイン状態
                string token = resultLogin.Token;

                // No session exists yet at this point, so the status is read with the serverUrl
                // argument rather than a session's ServerUrl.
                ResultLoginStatus resultLoginStatus = GetLoginStatusNoSession(token, serverUrl);

                Boolean isTrial = resultLogin.TrialFlag;

                SystemLog.WriteInfo(String.Format("[Command Function] Login() 4: {0} {1} {2} {3}",
                    resultLoginStatus.Status, resultLoginStatus.ExpireDate, resultLoginStatus.TermDate, serverUrl));
                SystemLog.WriteInfo(String.Format("[Command Function] Login() 4-1:{0} {1}", resultLoginStatus.TermDate, isTrial));

                //セッション有効化
                Session ss = new Session();
                // isNetwork false marks the session SSO_NETWORK even when LicenseType is Network.
                if (isNetwork)
                {
                    ss.LicenseType = LicenseType.Network;
                }
                else
                {
                    ss.LicenseType = LicenseType.SSO_NETWORK;
                }
                ss.DevKey = devKey;
                ss.AppId = appId;
                ss.AppName = resultLogin.ApplicationName;
                // CanStandalone returns false, so new sessions always start with CanStandalone
                // false.
                ss.CanStandalone = CanStandalone(token);
                ss.IsLicenseValid = true;
                ss.TermDate = resultLoginStatus.TermDate;
                ss.ExpireDate = resultLoginStatus.ExpireDate;
                ss.User = user;
                ss.Password = password;
                ss.Token = resultLogin.Token;
                ss.CompanyId = 0;
                ss.AloSDKLogoutCalled = false;
                ss.DeviceInfo = Machin.getDeviceUserId(winUser);
                ss.IsNetwork = isNetwork;
                ss.WinUser = winUser;
                ss.Trial = isTrial;
                // TrialLimit is set only for trial logins. SwitchLicenseMode later uses it to cap
                // ExpireDate.
                if (isTrial)
                {
                    ss.TrialLimit = resultLoginStatus.TermDate;
                }
                ss.ProcNameList = procNameList;
                ss.TheEndOfProcList = theEndOfProcList;
                ss.ServerUrl = serverUrl;

                // The first trial login for an appId stores the server's term date in the
                // registry. Later logins keep whichever is earlier, the stored date or the
                // server's, so a later server term cannot extend the trial.
                if (ss.isTrialLicense())
                {
                    // A term date before TermBaseDT would give a negative offset, so it is only
                    // logged and the registry is left as it is.
                    if (resultLoginStatus.TermDate < TermBaseDT)
                    {
                        SystemLog.WriteWarning(String.Format("[Command Function] Login() 4-2 illegal termDate : {0}",
                                                            resultLoginStatus.TermDate));
                    }
                    else
                    {
                        string valueName = termDateRegName(appId);
                        DateTime? termDate = termDateFromReg(valueName);
                        if (termDate == null)
                        {
                            // Offset in whole seconds from TermBaseDT; for example, a term date 10
                            // days after TermBaseDT is stored as 864000, and termDateFromReg adds
                            // those seconds back.
                            int termDiffSecond = (int)resultLoginStatus.TermDate.Subtract(TermBaseDT).TotalSeconds;
                            RegistryUtil.Write(@"Software\Pribedex2\su", valueName, termDiffSecond);
                            SystemLog.WriteInfo(String.Format("[Command Function] Login() 4-3 write:{0} {1}",
                                                            resultLoginStatus.TermDate, termDiffSecond));
                        }
                        else if (termDate < resultLoginStatus.TermDate)
                        {
                            // レジストリから読み込んだ日付を取る。
                            resultLoginStatus.TermDate = (DateTime)termDate;
                            // The registry date wins only when it is earlier than the server's, so
                            // the session's term and trial limit shrink to it.
                            ss.TermDate = resultLoginStatus.TermDate;
                            // ExpireDate becomes the earlier of the two dates; for example, a term
                            // of day 5 with an expiry of day 9 gives day 5.
                            ss.ExpireDate = resultLoginStatus.TermDate < resultLoginStatus.ExpireDate ? resultLoginStatus.TermDate : resultLoginStatus.ExpireDate;
                            ss.TrialLimit = resultLoginStatus.TermDate;
                            SystemLog.WriteInfo(String.Format("[Command Function] Login() 4-4 read:{0}", resultLoginStatus.TermDate));
                        }
                    }
                }


                SystemLog.WriteInfo(String.Format("[Command Function] Login 5: ss.IsLicenseValid=true {0} {1} {2}",
                                                ss.TermDate, ss.ExpireDate, resultLoginStatus.ExpireDate));


                // A session is created only on a successful login, but the login result is
                // returned to the caller either way.
                SessionService.CreateSessionTask(ss);
            }
            SystemLog.WriteInfo("[Command Function] Login() 6: ");

            return resultLogin;
        }

        // 2018/1/26 試験運用の最終利用日時を保持するレジストリのフィールド名を取得する。
        private String termDateRegName(String appId)
        {
            // Each appId gets its own registry value name under Software\Pribedex2\su, so trial
            // dates of different applications do not overwrite one another.
            return FileUtil.Encryption(String.Format("{0}アプリID", appId));
        }

        // 2018/1/26 試験運用の最終利用日時を保持するレジストリのフィールドから最終利用日時を取得する。
        private DateTime? termDateFromReg(String name)
        {

            // A missing value means no trial date has been stored yet for this appId, and Login
            // then writes one.
            if (!RegistryUtil.Exist(@"Software\Pribedex2\su", name))
            {
                return null;
            }
            Object numObj;
            RegistryUtil.Read(@"Software\Pribedex2\su", name, out numObj);
            // The value is stored as an int count of seconds (see Login), so it is parsed back
            // into seconds here.
            int numInt = Int32.Parse(numObj.ToString());

            return TermBaseDT.AddSeconds(numInt);

        }

        /// <summary>
        /// ログアウト(未利用でログアウトした場合は、利用可に戻すようにする)
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool Logout(string token)
        {
            bool result = false;
            // The session is looked up before the backend call because the Network logout needs
            // its ServerUrl.
            Session ss = SessionService.GetSession(token);
            switch (LicenseType)
            {
                case LicenseType.Standalone:
                    result = StandaloneAPI.Logout(token);
                    break;

                case LicenseType.Network:
                    result = WebApi.Logout(token, ss.ServerUrl);
                    break;
            }
            // On success the session is deleted. On failure it is kept, with AloSDKLogoutCalled
            // set to record the attempt.
            if (result)
            {
                // セッション削除
                if (ss != null)
                {
                    SessionService.Delete(ss);
                }
            }
            else
            {
                ss.AloSDKLogoutCalled = true;
                SessionService.Update(ss);
            }
            return result;
        }

        /// <summary>
        /// ライセンスモード切り替え
        /// </summary>
        /// <param name="token"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public ResultLicenseMode SwitchLicenseMode(string token, LicenseType mode, DateTime? requestTermTimestamp)
        {
            ResultLicenseMode result = new ResultLicenseMode();
            // The session supplies the ServerUrl for the Network call and receives the new expiry
            // afterwards.
            Session ss = SessionService.GetSession(token);

            switch (LicenseType)
            {
                case LicenseType.Standalone:
                    result = StandaloneAPI.SwitchLicenseMode(token, mode, requestTermTimestamp);
                    break;

                case LicenseType.Network:
                    result = WebApi.SwitchLicenseMode(token, mode, requestTermTimestamp, ss.ServerUrl);
                    break;
            }
            // 成功
            if (result.Status == ApiStatus.Succeed)
            {
                // ライセンス切替
                if (ss.isTrialLicense())
                {
                    // Trial sessions expire at the earlier of TrialLimit and the new term; for
                    // example, a TrialLimit of day 3 and a term of day 7 give day 3.
                    ss.ExpireDate = ss.TrialLimit < result.TermTimestamp ? ss.TrialLimit : result.TermTimestamp;
                    SystemLog.WriteInfo(String.Format("[Command Function] SwitchLicenseMode : {0} {1}", ss.ExpireDate, result.TermTimestamp));
                }
                else
                {
                    ss.ExpireDate = result.TermTimestamp;
                }

                // The session's mode changes only after the backend confirms it. The object's own
                // LicenseType, which picks the backend, is not changed.
                ss.LicenseType = mode;

                // UpdateAndReg is used here, unlike Logout's failure path, which calls Update.
                SessionService.UpdateAndReg(ss);
            }
            return result;
        }

        /// <summary>
        /// スタンドアロン利用
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool CanStandalone(string token)
        {
            // Constant result; Login copies it into Session.CanStandalone.
            return false;
        }


        /// <summary>
        /// ログイン状態確認
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public ResultLoginStatus GetLoginStatus(string token)
        {
            ResultLoginStatus resultLoginStatus = new ResultLoginStatus();
            // Uses the ServerUrl stored in the session. Login calls GetLoginStatusNoSession
            // instead, because it has no session yet.
            Session ss = SessionService.GetSession(token);

            switch (LicenseType)
            {
                case LicenseType.Standalone:
                    resultLoginStatus = StandaloneAPI.GetLoginStatus(token);
                    break;

                case LicenseType.Network:
                    resultLoginStatus = WebApi.GetLoginStatus(token, ss.ServerUrl);
                    break;
            }

            return resultLoginStatus;
        }

        /// <summary>
        /// ネットワーク認証でのログイン状態取得(セッション作成なし)
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public ResultLoginStatus GetLoginStatusNoSession(string token, string serverUrl)
        {
            // Same dispatch as GetLoginStatus, but takes the server URL directly, so it works
            // before any session is created.
            ResultLoginStatus resultLoginStatus = new ResultLoginStatus();

            switch (LicenseType)
            {
                case LicenseType.Standalone:
                    resultLoginStatus = StandaloneAPI.GetLoginStatus(token);
                    break;

                case LicenseType.Network:
                    resultLoginStatus = WebApi.GetLoginStatus(token, serverUrl);
                    break;
            }

            return resultLoginStatus;
        }

        /// <summary>
        /// セッションからログイン状態取得
        /// 基本的にエラー時は　ApiStatus.Failed　をセットして返す
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public ResultLoginStatus GetLoginStatusFromSession(string token)
        {
            ResultLoginStatus resultLoginStatus = new ResultLoginStatus();
            Session ss = SessionService.GetSession(token);
            if (ss != null)
            {
                // Built only from the cached session, without any backend call. Validity maps to
                // Succeed or Failed.
                resultLoginStatus.Status = ss.IsLicenseValid ? ApiStatus.Succeed : ApiStatus.Failed;
                resultLoginStatus.LicenseMode = ss.LicenseType;
                resultLoginStatus.ExpireDate = ss.ExpireDate;
                resultLoginStatus.TermDate = ss.TermDate;
            }
            else
            {
                resultLoginStatus.Status = ApiStatus.Failed;
                resultLoginStatus.LicenseMode = LicenseType.None;
                // Fixed placeholder dates mark "no session", together with the Failed status and
                // LicenseType.None.
                resultLoginStatus.ExpireDate = new DateTime(1900, 1, 1);
                resultLoginStatus.TermDate = new DateTime(1900, 1, 1);
            }

            return resultLoginStatus;
        }

        /// <summary>
        /// セッションからPing状態取得
        /// 基本的にエラー時は true をセットして返す
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public Boolean GetPingFromSession(string token)
        {
            Session ss = SessionService.GetSession(token);
            if (ss == null)
            {
                // A missing session counts as reachable (true), the opposite of the failure
                // default in GetLoginStatusFromSession.
                return true;
            }
            else
            {
                return ss.Ping;
            }
        }

        /// <summary>
        /// ライセンス返却
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool ReturnLicense(string token)
        {
            // ネットワークライセンスモードのみ返却可能
            if (LicenseType == LicenseType.Network)
            {
                // Only Network-mode objects reach this point; other modes return false below.
                Session ss = SessionService.GetSession(token);
                if (ss == null)
                {
                    return false;
                }
                // 貫通にした場合にはloginモードに戻してからログアウト
                if (ss.LicenseType == LicenseType.Standalone)
                {
                    // A session switched to Standalone is first switched back to Network, and the
                    // license is not returned if that switch fails.
                    if (SwitchLicenseMode(token, LicenseType.Network, null).Status != ApiStatus.Succeed)
                    {
                        return false;
                    }
                }
                return Logout(token);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// アプリケーション切り替え契約確認
        /// </summary>
        /// <param name="devKey"></param>
        /// <param name="appId"></param>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public ResultSwitchApplication SwitchApplication(string devKey, string appId, string user, string password, string winUser, string serverUrl)
        {
            // Always goes to WebApi, whatever LicenseType is set.
            return WebApi.SwitchApplication(devKey, appId, user, password, serverUrl);
        }

        /// <summary>
        /// 引き継ぎ
        /// </summary>
        /// <param name="sessionStr"></param>
        /// <param name="aloTheEndOfProc"></param>
        /// <param name="aloProcName"></param>
        /// <param name="winUser"></param>
        /// <param name="appId"></param>
        /// <param name="appIdPermanent"></param>
        /// <returns></returns>
        public bool ImportSession(string sessionStr, Boolean aloTheEndOfProc, string aloProcName, string winUser, string appId, string appIdPermanent)
        {

            Session newSs = new Session();
            SystemLog.WriteInfo("[CommandFunction]ImportSession() 1:");
            // Rebuilds the session from the exported string, including AppId, AuthFileType,
            // DeviceInfo, Token and ApplyDate, which are checked below.
            newSs.OpenSessionStr("", sessionStr);
            if (!string.IsNullOrEmpty(appId) || !string.IsNullOrEmpty(appIdPermanent))
            {
                // When either id is given, the imported AppId must equal one of them.
                if (!appId.Equals(newSs.AppId) && !appIdPermanent.Equals(newSs.AppId)) {
                    SystemLog.WriteInfo("[CommandFunction]ImportSession() 1-2: " + appId + " " + appIdPermanent + " " +  newSs.AppId);
                    return false;
                }
            }
            SystemLog.WriteInfo("[CommandFunction]ImportSession() 2:");
            string deviceInfoUsingAT = Machin.getDeviceUserId(winUser);
            // Only AuthFileType 1 and 3 can be imported, and both need a matching device and user
            // id: 1 becomes a network session, 3 a non-network one. Types 0, 2 and 4 are refused,
            // and any other value passes through unchanged.
            switch (newSs.AuthFileType)
            {
                case 0:
                    SystemLog.WriteInfo("[CommandFunction]ImportSession() 3:");
                    //未認証はまずい
                    return false;

                case 1:
                    SystemLog.WriteInfo("[CommandFunction]ImportSession() 4: " + newSs.DeviceInfo + ", " + deviceInfoUsingAT);
                    //スタンドアロンと相手のユーザー名が異なる場合はネットワーク切り替えに出来ない
                    if (newSs.DeviceInfo != deviceInfoUsingAT)
                    {
                        return false;
                    }
                    //ネットワークへ切り替え
                    newSs.IsNetwork = true;
                    break;

                case 2:
                    //ネットワークはスタンドアロンへ切り替えられない
                    SystemLog.WriteInfo("[CommandFunction]ImportSession() 5:");
                    return false;

                case 3:
                    SystemLog.WriteInfo("[CommandFunction]ImportSession() 6:");
                    //スタンドアロンと相手のユーザー名が異なる場合は引き継がない
                    if (newSs.DeviceInfo != deviceInfoUsingAT)
                    {
                        return false;
                    }
                    newSs.IsNetwork = false;
                    break;

                case 4:
                    //スタンドアロン貫通はそのまま
                    SystemLog.WriteInfo("[CommandFunction]ImportSession() 7:");
                    return false;
            }
            SystemLog.WriteInfo("[CommandFunction]ImportSession() 8:");
            // Each token can be imported only once, because WriteImported below records it.
            if (RegistryToken.ExistImported(newSs.Token))
            {
                return false;
            }
            //利用開始日時が現在に時刻より未来なら引継ぎしない
            if (newSs.ApplyDate > DateTime.Now)
            {
                SystemLog.WriteWarning(String.Format("[CommandFunction]Before the license apply date: ApplyDate = {0}", newSs.ApplyDate));
                return false;
            }

            SystemLog.WriteInfo("[CommandFunction]ImportSession() 9:");

            //セッション
            newSs.WinUser = winUser;
            // Adds this process to the imported session's process lists, so they stay the same
            // length, as Login's logging expects.
            newSs.ProcNameList.Add(aloProcName);
            newSs.TheEndOfProcList.Add(aloTheEndOfProc);
            // The session is created before its token is recorded, and the serialized string is
            // written after it.
            SessionService.CreateSessionTask(newSs);

            RegistryToken.WriteImported(newSs.Token);
            RegistryToken.Write(newSs.Token, newSs.SessionStr());
            SystemLog.WriteInfo("[CommandFunction]ImportSession() 10:");

            return true;
        }

        public string ExportSession(string devKey, string appId, string winUser)
        {
            string result = string.Empty;

            Session ss = SessionService.GetSession(devKey, appId, String.Empty, winUser);
            if (ss != null)
            {
                // Sets the AuthFileType that goes into the exported string: 1 becomes 2, 3 and 4
                // become 4, and 0 stays 0. Type 2 returns an empty string and keeps the session.
                // ImportSession refuses types 2 and 4, so strings from a type 1 or 3 session
                // cannot be imported back through it.
                switch (ss.AuthFileType)
                {
                    case 0:
                        //未認証はまずい
                        ss.AuthFileType = 0;
                        break;

                    case 1:
                        ss.AuthFileType = 2;
                        break;

                    case 2:
                        //引き継ぎ不可
                        return result;

                    case 3:
                        ss.AuthFileType = 4;
                        break;

                    case 4:
                        ss.AuthFileType = 4;
                        break;
                }

                // The type is changed before SessionStr so the new type goes into the string. The
                // session is then removed, so it exists only in the returned string.
                RegistryToken.Delete(ss.Token);
                result = ss.SessionStr();
                SessionService.Remove(ss);
            }
            else
            {
                result = string.Empty;
            }

            return result;
        }

        #endregion
    }

}

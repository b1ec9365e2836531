/*
 * Keeps the live set of license sessions and polls each one on its own background task. Sessions
 * come in through Restore, which reads session files and then registry entries, or through
 * CreateSessionTask, which merges a session into an equal entry or adds it and starts its loop.
 * Every ApiConfig.Interval, each loop checks the network login status or the standalone expiry
 * date, prunes watched processes, logs out when none remain and logs in again after a failed
 * status call. A loop ends when Procedure.IsQuit is set, or when its session is removed or loses
 * its file. The shared collection is also the lock object, Update writes session files under it,
 * and SystemTask separately compares the clock with a saved time to catch clocks set back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IxriTro;
using NorneTia;
using BriteSessionClient;
using CommonUtil;

namespace LandeNia.Component
{
    public static class SessionService
    {
        #region 変数

        /// <summary>
        /// Command client built for network licensing; the polling loop uses it for login status,
        /// server ping and login again.
        /// </summary>
        private static readonly CommandFunction NetWorkCmd = new CommandFunction(LicenseType.Network);
        /// <summary>
        /// The one live collection, and also the lock object for the reads, adds, removals and
        /// Update writes in this class.
        /// </summary>
        private static SessionCollection _ssc = new SessionCollection();
        /// <summary>
        /// Passed as the id of each polling task; it is read and incremented inside the task's
        /// delegate, so the value is taken when the task starts running.
        /// </summary>
        private static int _sessionIndex = 0;
        /// <summary>
        /// Holds the saved system time that SystemTask compares against the clock.
        /// </summary>
        private static SystemWatcher sw = new SystemWatcher();

        #endregion

        #region Session操作

        /// <summary>
        /// Rebuilds sessions at startup in two passes: first each .txt session file in the session
        /// directory, then each session stored under a registry token. A standalone session is kept
        /// only if its token is still in the registry; any other session needs only to open. A
        /// registry session that Same matches to an entry restored from a file updates that entry
        /// instead of starting a second task.
        /// </summary>
        public static void Restore()
        {
            SystemLog.WriteInfo("[SessionService] Restore 1:");

            foreach (string s in FileUtil.FindFile(NorneTia.Directory.Session, "*.txt"))
            {
                Session ss = new Session();
                bool valid = ss.Open(s);

                if (valid && (ss.LicenseType == LicenseType.Standalone))
                    valid = RegistryToken.Exist(ss.Token);

                if (valid)
                {
                    SystemLog.WriteInfo("[SessionService] Restore 1-2:");
                    CreateSessionTask(ss);
                }
            }

            SystemLog.WriteInfo("[SessionService] Restore 2:");

            string[] tokens = RegistryToken.List();
            // A null token list ends Restore after the file pass.
            if (tokens == null) return;

            SystemLog.WriteInfo($"[SessionService] Restore 3: tokens.Length:{tokens.Length}");

            foreach (string token in tokens)
            {
                SystemLog.WriteInfo($"[SessionService] Restore 4: token:{token}");
                
                Session ss = new Session();
                // The session is opened from its stored session text with an empty file name;
                // CreateSessionTask then saves it to a new file if its Filename does not exist on
                // disk.
                bool valid = ss.OpenSessionStr(string.Empty, RegistryToken.ReadSession(token));

                if (valid && (ss.LicenseType == LicenseType.Standalone))
                {
                    valid = RegistryToken.Exist(ss.Token);
                    SystemLog.WriteInfo($"[SessionService] Restore 5: valid:{valid}");
                }

                if (valid) 
                {
                    CreateSessionTask(ss);
                    SystemLog.WriteInfo($"[SessionService] Restore 6: CreateSessionTask(ss) called.");
                }
            }
        }

        public static Session GetSession(string token)
        {
            // Token lookup under the lock, so it cannot run while a session is added or removed.
            lock (_ssc) return _ssc.GetSession(token);
        }

        /// <summary>
        /// Keeps the file but marks the license invalid. The polling loop skips every check while
        /// IsLicenseValid is false. The file is written through Update, so that a polling pass
        /// writing it at the same time cannot make the write fail.
        /// </summary>
        public static void Delete(Session ss)
        {
            ss.IsLicenseValid = false;
            Update(ss);
        }

        /// <summary>
        /// Returns false for null or if any step throws, otherwise true. A standalone session's
        /// registry token is deleted first. Once Removed is set, the session's polling loop exits
        /// at its next pass and Update stops writing its file.
        /// </summary>
        public static bool Remove(Session ss)
        {
            try
            {
                if (ss == null) return false;

                if (ss.LicenseType == LicenseType.Standalone)
                {
                    RegistryToken.Delete(ss.Token);
                }

                ss.Removed = true;
                ss.IsLicenseValid = false;

                // Adds and removes are made under this lock, and so is the file's removal, so that
                // Update cannot write the file again. The loops here that read _ssc by index take it
                // too, so that a removal cannot shrink the list under them.
                lock (_ssc)
                {
                    // Matches by file name without extension, not by reference, so this drops the
                    // first entry with that name.
                    _ssc.Remove(ss.Filename);
                    FileUtil.DeleteFile(ss.Filename);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A removed session is not written: its polling pass may still be running after Remove.
        /// </summary>
        public static void Update(Session ss)
        {
            lock (_ssc)
                if (!ss.Removed) ss.Overwrite();
        }

        /// <summary>
        /// Brings the registry in line with the license type before writing the file. A standalone
        /// session gets its session text stored under its token only if no entry exists yet, so an
        /// existing entry is not refreshed; any other type has its token entry removed.
        /// </summary>
        public static void UpdateAndReg(Session ss)
        {
            if (ss.LicenseType == LicenseType.Standalone)
            {
                if (!RegistryToken.Exist(ss.Token))
                {
                    RegistryToken.Write(ss.Token, ss.SessionStr());
                }
            }
            else
            {
                if (RegistryToken.Exist(ss.Token))
                {
                    RegistryToken.Delete(ss.Token);
                }
            }

            ss.Overwrite();
        }

        /// <summary>
        /// If an equal session is already watched, its fields are copied over and the entry is
        /// kept, so no second polling task is started; an entry flagged removed is polled again.
        /// Otherwise the session gets a file if it has none, joins the collection and gets its own
        /// task.
        /// </summary>
        public static void CreateSessionTask(Session src)
        {
            SystemLog.WriteInfo("[SessionService] CreateSessionTask 1:");

            // The lock covers only this search loop; the add below takes it again.
            lock (_ssc)
            for (int i = 0; i < _ssc.Count; i++)
            {
                var ss = _ssc[i];

                SystemLog.WriteInfo($"[SessionService] CreateSessionTask 1-1:{ss.AppId} {ss.WinUser} {ss.User} {ss.TermDate} {ss.ExpireDate}");

                if (ss.Same(src))
                {
                    SystemLog.WriteInfo("[SessionService] CreateSessionTask 2:");

                    // Filename, AppId and any other field not listed keep the entry's own values,
                    // so the entry stays on its existing file.
                    ss.IsLicenseValid = src.IsLicenseValid;
                    ss.CanStandalone = src.CanStandalone;
                    ss.LicenseType = src.LicenseType;
                    ss.TermDate = src.TermDate;
                    ss.ExpireDate = src.ExpireDate;
                    ss.Token = src.Token;
                    ss.User = src.User;
                    ss.Password = src.Password;
                    ss.CompanyId = src.CompanyId;
                    ss.AloSDKLogoutCalled = src.AloSDKLogoutCalled;
                    ss.DeviceInfo = src.DeviceInfo;
                    ss.IsNetwork = src.IsNetwork;
                    ss.WinUser = src.WinUser;
                    ss.ProcNameList = src.ProcNameList;
                    ss.TheEndOfProcList = src.TheEndOfProcList;

                    if (ss.Removed)
                    {
                        SystemLog.WriteInfo("[SessionService] CreateSessionTask 3:");

                        // Clearing the flag and starting a new loop puts the reused entry back
                        // under polling.
                        ss.Removed = false;
                        Task.Factory.StartNew(() => SessionTask(_sessionIndex++, ss));
                    }

                    // Removed is false here on every path, so this direct write does what Update
                    // would do.
                    ss.Overwrite();
                    return;
                }
            }

            lock (_ssc)
            {
                // A session with no file on disk is saved to a new GUID-named .txt file in the
                // session directory before it joins the collection.
                if (!FileUtil.ExistsFile(src.Filename))
                {
                    SystemLog.WriteInfo("[SessionService] CreateSessionTask 4:");

                    src.Save(SessionUtil.GetNewSessionFileName());

                    SystemLog.WriteInfo("[SessionService] CreateSessionTask 5:");
                }

                SystemLog.WriteInfo("[SessionService] CreateSessionTask 6:");

                _ssc.Add(src);
                SystemLog.WriteInfo("[SessionService] CreateSessionTask 7:");
            }

            SystemLog.WriteInfo("[SessionService] CreateSessionTask 8:");

            // The task is started after the lock is released, and the added session gets its own
            // loop.
            Task.Factory.StartNew(() => SessionTask(_sessionIndex++, src));

            SystemLog.WriteInfo("[SessionService] CreateSessionTask 9:");
        }

        /// <summary>
        /// One pass per ApiConfig.Interval. The quit, removal and missing-file checks run first; a
        /// missing file removes the session through Remove, which also deletes the registry token
        /// of a standalone session. While IsLicenseValid is false a pass only sleeps, so an invalid
        /// session stays listed but unchecked until CreateSessionTask copies in a valid state.
        /// </summary>
        private static void SessionTask(int id, Session ss)
        {
            while (true)
            {
                if (Procedure.IsQuit)
                    break;

                if (ss.Removed)
                {
                    SystemLog.Write("Remove Session:AppId=" + ss.AppId);
                    return;
                }

                if (!FileUtil.ExistsFile(ss.Filename))
                {
                    Remove(ss);
                    return;
                }

                if (ss.IsLicenseValid)
                {
                    // A network session asks the server for its status once, and the three steps
                    // below share that result. For other sessions ret_login is null, and each step
                    // returns or branches before reading it.
                    var ret_login = CheckNetworkLicense(ss);
                    // May turn the session standalone, and in that case the validity check below
                    // already applies the standalone expiry rule.
                    CheckLicenseType(ss, ret_login);
                    var valid = UpdateLicenseValid(ss, ret_login);

                    if (valid)
                    {
                        SystemLog.WriteInfo($"[SessionService] SessionTask 1: {ss.ProcNameList.Count}");

                        // プロセス監視
                        var removeList = new List<int>();

                        for (int i = 0; i < ss.ProcNameList.Count; i++)
                        {
                            SystemLog.WriteInfo($"[SessionService] SessionTask 2: {ss.TheEndOfProcList[i]} {ss.ProcNameList[i]}");
                            
                            // An entry is dropped only when ProcessUtil.Exist is false, its end
                            // flag or the logout flag is set, and either logout was called or the
                            // license is network. Standalone entries with only the end flag set
                            // stay listed.
                            if (ss.TheEndOfProcList[i] || ss.AloSDKLogoutCalled)
                            {
                                if (!ProcessUtil.Exist(ss.ProcNameList[i]))
                                {
                                    if (ss.AloSDKLogoutCalled || ss.LicenseType == LicenseType.Network)
                                    {
                                        removeList.Add(i);
                                    }
                                }

                            }
                        }

                        // Indices are removed from the highest down so that earlier removals do
                        // not shift later ones; with removeList [1, 3], removing 1 first would
                        // move entry 3 to index 2. Both lists are cut at the same index so they
                        // stay paired.
                        for (int i = removeList.Count - 1; 0 <= i; i--)
                        {
                            ss.ProcNameList.RemoveAt(removeList[i]);
                            ss.TheEndOfProcList.RemoveAt(removeList[i]);
                        }

                        // This is also true when the list started empty. Only a successful
                        // SwitchAndLogout marks the session invalid and clears the logout flag;
                        // after a failure, logout is tried again on the next pass.
                        if (ss.ProcNameList.Count == 0)
                        {
                            SystemLog.Write(ss.AppName + " logout (no process)");
                            if (SessionCommandClient.SwitchAndLogout(ss))
                            {
                                SystemLog.WriteInfo("[SessionService] SessionTask 1: ss.IsLicenseValid=false");
                                ss.IsLicenseValid = false;
                                ss.AloSDKLogoutCalled = false;
                            }
                        }
                        // Writes the pruned lists and any logout result; Update skips the write if
                        // the session was removed in the meantime.
                        Update(ss);
                    }

                    // UpdateLicenseValid returns false without changing the flag when the file is
                    // missing, so this step makes sure an expired or fileless standalone session
                    // ends up invalid and written.
                    if ((ss.LicenseType == LicenseType.Standalone) && !valid)
                    {
                        SystemLog.WriteInfo("[SessionService] SessionTask 2: (ss.LicenseType == LicenseType.Standalone) && !valid");
                        ss.IsLicenseValid = false;
                        Update(ss);
                    }

                    // Does anything only while the session is still valid and network, so a logout
                    // or expiry earlier in the pass stops it.
                    UpdateToken(ss, ret_login);
                }

                System.Threading.Thread.Sleep(ApiConfig.Interval);
            }
        }

        /// <summary>
        /// Returns null for any non-network session; the callers read the result only on their
        /// network paths.
        /// </summary>
        private static ResultLoginStatus CheckNetworkLicense(Session ss)
        {
            SystemLog.Write($"CheckNetworkLicense: {ss.IsLicenseValid}");
            if (ss.LicenseType == LicenseType.Network)
            {
                return NetWorkCmd.GetLoginStatus(ss.Token);
            }
            return null;
        }

        /// <summary>
        /// Acts only for a valid network session whose status call succeeded and reports standalone
        /// mode: the session becomes standalone and takes the server's dates. A trial license is
        /// capped at TrialLimit. For example, with TrialLimit 10 days out and a server ExpireDate
        /// 30 days out, ExpireDate becomes TrialLimit, while a server date 5 days out would be
        /// kept.
        /// </summary>
        private static void CheckLicenseType(Session ss, ResultLoginStatus ret)
        {
            if (!ss.IsLicenseValid) return;
            if (ss.LicenseType != LicenseType.Network) return;
            if (ret.Status != ApiStatus.Succeed) return;

            if (ret.LicenseMode == LicenseType.Standalone)
            {
                SystemLog.WriteInfo($"[SessionService] CheckLicenseType 1: ss.IsLicenseValid=true {ss.ExpireDate} {ret.ExpireDate}");

                ss.LicenseType = LicenseType.Standalone;
                ss.IsLicenseValid = true;

                if (ss.isTrialLicense())
                {
                    SystemLog.WriteInfo($"[SessionService] CheckLicenseType 2: {ss.TrialLimit} {ret.ExpireDate} {ret.TermDate}");

                    ss.ExpireDate = ss.TrialLimit < ret.ExpireDate ? ss.TrialLimit : ret.ExpireDate;
                    ss.TermDate = ss.TrialLimit < ret.TermDate ? ss.TrialLimit : ret.TermDate;
                }
                else {
                    SystemLog.WriteInfo($"[SessionService] CheckLicenseType 3:");

                    ss.ExpireDate = ret.ExpireDate;
                    ss.TermDate = ret.TermDate;
                }
                Update(ss);
            }
        }

        // トークンリフレッシュ
        private static void UpdateToken(Session ss, ResultLoginStatus ret)
        {
            if (!ss.IsLicenseValid) return;
            if (ss.LicenseType != LicenseType.Network) return;

            if (ret.Status != ApiStatus.Succeed)
            {
                SystemLog.WriteInfo("[Session service] UpdateToken() 1 :");

                ResultLogin retTok = NetWorkCmd.Login(ss.DevKey, ss.AppId, ss.DeviceInfo, ss.User, ss.Password, ss.TheEndOfProcList, ss.ProcNameList, ss.IsNetwork, ss.WinUser, ss.ServerUrl);
                if (retTok.Status == ApiStatus.Succeed)
                {
                    if (!ss.Token.CompareNoCase(retTok.Token))
                    {
                        ss.Token = retTok.Token;
                        Update(ss);
                    }
                }
            }
        }

        /// <summary>
        /// Works out this pass's validity and stores it on the session. A standalone session is
        /// valid while ExpireDate is not earlier than now. For a network session that the server
        /// does not answer by ping, the previous validity is kept and Ping is recorded false, so
        /// going offline cannot expire it; when the server answers, the session is valid exactly
        /// when the status call succeeded. A missing file returns false before any flag changes.
        /// </summary>
        private static bool UpdateLicenseValid(Session ss, ResultLoginStatus ret)
        {


            bool valid = false;
            bool ping = true;

            // 明示的に読み込めない時はずっと失敗する
            if (!File.Exists(ss.Filename)) return false;

            if (ss.LicenseType == LicenseType.Standalone)
            {
                if (ss.ExpireDate >= DateTime.Now)
                {
                    valid = true;
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                // 接続できない場合は有効期限は切れられない
                if (!NetWorkCmd.Ping(ss.ServerUrl))
                {
                    valid = ss.IsLicenseValid;
                    ping = false;
                }
                else
                {
                    if (ret.Status == ApiStatus.Succeed)
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;
                    }
                }
            }


            // Pingが違う時は
            if (ss.Ping != ping)
            {
                ss.Ping = ping;
                Update(ss);
            }

            if (ss.IsLicenseValid != valid)
            {
                SystemLog.WriteInfo($"[SessionService] UpdateLicenseValid 1: ss.IsLicenseValid={valid}");

                ss.IsLicenseValid = valid;
                Update(ss);
            }

            return valid;
        }

        #endregion

        /// <summary>
        /// Sessions are scanned in order, and each is tested against appId and then appIdPermanent,
        /// so an earlier session matching only the permanent id wins over a later one matching
        /// appId. A null or empty appIdPermanent is not tried.
        /// </summary>
        public static Session GetSession(string devKey, string appId, string appIdPermanent, string winUser)
        {
            Session ret = null;
            lock (_ssc)
            for (int i = 0; i < _ssc.Count; i++)
            {
                var ss = _ssc[i];

                if (ss.Same(devKey, appId, winUser))
                {
                    ret = ss;
                    break;
                }
                else if (!string.IsNullOrEmpty(appIdPermanent) && ss.Same(devKey, appIdPermanent, winUser))
                {
                    ret = ss;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first matching session's type, or LicenseType.Invalid when no session's
        /// token matches.
        /// </summary>
        public static LicenseType GetLicenseType(string token)
        {
            var ret = LicenseType.Invalid;
            lock (_ssc)
            for (int i = 0; i < _ssc.Count; i++)
            {
                var ss = _ssc[i];

                if (ss.Token.CompareNoCase(token))
                {
                    return ss.LicenseType;
                }
            }
            return ret;
        }

        /// <summary>
        /// The returned collection is new but holds the same Session objects, so changes to its
        /// items affect the live sessions. Only sessions that pass CanListup for winUser are
        /// included.
        /// </summary>
        public static SessionCollection GetSessionList(string winUser)
        {
            var ssc = new SessionCollection();
            lock (_ssc)
            for (int i = 0; i < _ssc.Count; i++)
            {
                var ss = _ssc[i];

                if (!ss.CanListup(winUser)) continue;

                ssc.Add(ss);
            }

            return ssc;
        }
        
        /// <summary>
        /// 起動中のネットワーク認証トークンのリストを返す
        /// </summary>
        public static List<string> GetActiveTokens()
        {
            var ret = new List<string>();

            lock (_ssc)
            for (int i = 0; i < _ssc.Count; i++)
            {
                var ss = _ssc[i];

                if (!ss.IsLicenseValid) continue;
                if (ss.LicenseType != LicenseType.Network) continue;

                ret.Add(ss.Token);
            }

            return ret;
        }

        /// <summary>
        /// Starts SystemTask on a background task and returns at once; that loop has no exit
        /// condition.
        /// </summary>
        public static void CreateSystemTask()
        {
            Task.Factory.StartNew(() => SystemTask());
        }

        /// <summary>
        /// Compares the clock with a saved time every ApiConfig.Interval. If the clock is a day or
        /// more behind the saved time, every standalone session gets DeleteReservation and is
        /// written, and the saved time is reset to now. The saved time is also rewritten whenever
        /// it is an hour or more off in either direction. For example, saved 12:00 with clock 13:00
        /// rewrites it; a clock set back two days flags the standalone sessions; a clock set back
        /// five hours only resets the saved time.
        /// </summary>
        public static void SystemTask()
        {
            // 前回保存した時間から始める
            if (sw.Exists()) sw.Open();
            while (true)
            {
                // A missing file is recreated and reopened before the comparison.
                if (!sw.Exists())
                {
                    sw.Create();
                    sw.Open();
                }

                TimeSpan ts = DateTime.Now - sw.SystemTime;
                if (ts.TotalDays <= -1)
                {
                    SystemLog.WriteWarning($"[SessionService] 不正なシステム時間操作を検知 now = {DateTime.Now}, old = {sw.SystemTime}");

                    // The lock keeps the collection from changing while each session is checked.
                    lock (_ssc)
                    for (int i = 0; i < _ssc.Count; i++)
                    {
                        var ss = _ssc[i];
                        if (ss.LicenseType == LicenseType.Standalone)
                        {
                            ss.DeleteReservation = true;
                            Update(ss);
                        }
                    }
                    sw.SystemTime = DateTime.Now;
                    sw.Overwrite();
                }

                if ((1 <= ts.TotalHours) || (ts.TotalHours <= -1))
                {
                    sw.SystemTime = DateTime.Now;
                    if (sw.Overwrite()) SystemLog.Write($"[SessionService] システム情報ファイルを更新 systemtime = {sw.SystemTime}");
                }

                System.Threading.Thread.Sleep(ApiConfig.Interval);
            }
        }
    }
}

/*
 * Tray-resident console that lists the license sessions reported by Brite.BriteCommand and keeps
 * the list in step by polling. The constructor reads the ini settings, ensures a shared-memory
 * block exists, builds the tray icon and menus, and starts two Forms timers. tm refreshes the
 * rows, forces logout of sessions marked for deletion, and shows success or failure balloons from
 * shared memory and request files. tm2 shows the window when a show-request file appears. Each row
 * is an object[] with the Session at index 0 and display strings at 1–7, which the "[n]" column
 * bindings and sorting read. Closing, minimizing and Escape only hide the window; Destroy shuts
 * the application down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using Drawing = System.Drawing;
using Forms = System.Windows.Forms;
using CommonUtil;
using NorneTia;
using BriteSessionClient;
using Brite;
using ValvaZa;
using IxriTro;

namespace ConsoleWindow
{
    /// <summary>
    /// ConsoleWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ConsoleWindow : Window
    {

        #region フィールド
        /// <summary>
        /// Stays true until the first tray double-click, tray menu opening or show-request file;
        /// each of those paths calls Hide() once and then clears it.
        /// </summary>
        private bool firstFlg = true;
        /// <summary>
        /// Binding path of the current sort column. "[1]" indexes the app-name cell of each row
        /// array, and SortListView compares this value with the clicked path to decide whether to
        /// flip direction.
        /// </summary>
        private string OrderBy = "[1]";
        /// <summary>
        /// Current sort direction. Header clicks flip it, and re-sorts after AddSession and
        /// UpdateView reuse it unchanged.
        /// </summary>
        private Forms.SortOrder OrderType = Forms.SortOrder.Ascending;
        private Forms.ContextMenuStrip _contextMenu;
        private Forms.NotifyIcon _notifyIcon;
        private Forms.ToolStripMenuItem _showDialog;
        private Forms.ToolStripMenuItem _logout;
        private Forms.ToolStripMenuItem _restartService;
        /// <summary>
        /// Polling timer for TmOnTick. It is kept as a field so the forced-logout path can stop and
        /// restart it around its modal message box.
        /// </summary>
        private Forms.Timer tm;

        private static string _licenseManagerUrl = "";
        /// <summary>
        /// Fallback address shown by ApiInfo when a session has no ServerUrl. The constructor sets
        /// it from the ini KeyLocation value with "/brite/api" appended.
        /// </summary>
        private static string _ApiUrl = "";

        /// <summary>
        /// Used by KillProcess to send WM_CLOSE. SendMessage returns only after the target window
        /// has handled the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Lets KillProcess bring the target's main window to the front before asking it to close.
        /// </summary>
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Win32 WM_CLOSE message id passed to SendMessage.
        /// </summary>
        static uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Returns false when the machine has no connection. Together with PingToApi, it decides
        /// whether logout goes through the server or falls back to exporting an auth file.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);
        #endregion

        #region 定数
        #endregion

        #region クラス プロパティ
        // オンラインヘルプURL
        public static string OnlineHelpUrl => "https://help.product.example/";

        #endregion

        #region プロパティ
        #endregion

        #region コンストラクタ and デストラクタ
        public ConsoleWindow()
        {
            InitializeComponent();

            this.StateChanged += OnStateChanged;
            // Runs before ApiConfig.WindowUpdateTimer and ApiConfig.FileAuth are read further down
            // in this constructor.
            ApiConfig.Initialize();
            IniFile iniFile = new IniFile(Const.ConfigFile);
            _licenseManagerUrl = iniFile.GetValue(Const.SecSystem, Const.LicenseManagerUrl);
            _ApiUrl = iniFile.GetValue(Const.SecSystem, Const.KeyLocation) + "/brite/api";
            // These maintenance menu items are always collapsed here, whatever the configuration.
            mnuReset.Visibility = Visibility.Collapsed;
            mnuSessionDir.Visibility = Visibility.Collapsed;
            mnuMonitorDir.Visibility = Visibility.Collapsed;
            mnuStartup.Visibility = Visibility.Collapsed;
            mnuRegistration.Visibility = Visibility.Collapsed;
            mnuVersion.Visibility = Visibility.Collapsed;
            mnuHelp.Visibility = Visibility.Collapsed;

            Closing += OnClosing;
            this.PreviewKeyDown += OnPreviewKeyDown;

            // The 5 × 1024 = 5120-byte block named "MonitoredApplication" is created only when
            // absent, because another process may already own it. TmOnTick reads authentication
            // results from it.
            if (!ShareMemory.Exist("MonitoredApplication"))
            {
                ShareMemory.Create("MonitoredApplication", 5 * 1024);
            }
            // InitTasktray must run first, because InitTasktrayContextMenu attaches its menu to
            // _notifyIcon and would dereference null otherwise.
            InitTasktray();
            InitTasktrayContextMenu();
            InitContextMenu();

            //遅延起動を少なくする為2回に分けて呼び出す。
            tm = new Forms.Timer();
            tm.Interval = ApiConfig.WindowUpdateTimer;
            tm.Tick += TmOnTick;
            tm.Start();

            // The window starts hidden; the tray icon is the user's way in.
            HideWindow(this);

            Forms.Timer tm2 = new Forms.Timer();
            // Checks every 500 ms for the show-request file handled in Tm2OnTick.
            tm2.Interval = 500;

            tm2.Tick += Tm2OnTick;
            tm2.Start();

            //ライセンスファイル認証の場合はすべてのセッションをログアウトするボタンは非表示
            if (ApiConfig.FileAuth != NorneTia.FileAuthType.None)
            {
                // Hides the "log out all sessions" menu item whenever file authentication is in
                // use.
                mnuDeleteAllSession.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Minimizing is turned into hiding. The state is reset to Normal first, so the window
        /// reappears restored rather than minimized.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                WindowState = System.Windows.WindowState.Normal;
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Cancelling the close keeps the window and both timers alive; only Destroy ends the
        /// application.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Callable from any thread. Clearing the tray icon before shutdown stops it lingering in
        /// the notification area.
        /// </summary>
        public void Destroy()
        {
            // GUIスレッド以外から呼ばれたらGUIスレッドで呼び出す。
            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the UI thread has run the shutdown.
                Dispatcher.Invoke(new Action(() =>
                {
                    _notifyIcon.Icon = null;
                    Application.Current.Shutdown();
                }));
                return;
            }

            _notifyIcon.Icon = null;
            Application.Current.Shutdown();
        }
        #endregion

        private void InitTasktray()
        {
            // The double-click handler toggles the window, and the context menu is attached later
            // by InitTasktrayContextMenu.
            _notifyIcon = new Forms.NotifyIcon()
            {
                Text = @"B-rite Runtime 2",
                Icon = Properties.Resources.brite_runtime_2,
                Visible = true
            };
            _notifyIcon.DoubleClick += NotifyIconOnDoubleClick;
        }

        /// <summary>
        /// On the first use, Hide() runs before the toggle; the window is then Hidden, so
        /// SwitchVisibility shows it.
        /// </summary>
        private void NotifyIconOnDoubleClick(object sender, EventArgs eventArgs)
        {
            if (firstFlg)
            {
                this.Hide();
                firstFlg = false;
            }
            SwitchVisibility(this);
        }

        /// <summary>
        /// Toggles visibility. When showing, a minimized window is restored and activated, so
        /// repeated double-clicks alternate between hidden and focused.
        /// </summary>
        private void SwitchVisibility(Window wnd)
        {
            if (wnd.Visibility == Visibility.Visible)
            {
                wnd.Visibility = Visibility.Hidden;
            }
            else
            {
                wnd.Visibility = Visibility.Visible;
                if (wnd.WindowState == System.Windows.WindowState.Minimized)
                {
                    wnd.WindowState = System.Windows.WindowState.Normal;
                }
                wnd.Activate();
            }
        }
        /// <summary>
        /// Unlike SwitchVisibility, this always shows, restores and activates the window. It is
        /// used by the tray "show dialog" item.
        /// </summary>
        private void ShowDialog(Window wnd)
        {
            wnd.Visibility = Visibility.Visible;
            if (wnd.WindowState == System.Windows.WindowState.Minimized)
            {
                wnd.WindowState = System.Windows.WindowState.Normal;
            }
            wnd.Activate();
        }

        /// <summary>
        /// Resets the state to Normal before hiding, so a later show does not come back minimized.
        /// </summary>
        private void HideWindow(Window wnd)
        {
            wnd.WindowState = System.Windows.WindowState.Normal;
            wnd.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ListView右クリックメニューの作成
        /// </summary>
        private void InitContextMenu()
        {
            // Item order matters: lvSessionContextOpen rewrites the header of Items[0], so the
            // logout item must stay first.
            ContextMenu menu = new ContextMenu();

            MenuItem change = new MenuItem() { Header = "ログアウトする" };
            change.Click += DeleteSession;
            menu.Items.Add(change);

            MenuItem terminate = new MenuItem() { Header = "アプリを終了する" };
            terminate.Click += TerminateApp;
            menu.Items.Add(terminate);

            MenuItem api = new MenuItem() { Header = "接続先情報" };
            api.Click += ApiInfo;
            menu.Items.Add(api);

            lvSession.ContextMenu = menu;

            lvSession.ContextMenuOpening += lvSessionContextOpen;

        }

        /// <summary>
        /// Chooses the label for the first menu item from the selected session. A network session
        /// with Standalone license type gets the "return license" label; every other case,
        /// including non-network sessions, gets "log out". Exceptions are logged instead of
        /// escaping the event.
        /// </summary>
        private void lvSessionContextOpen(object sender, EventArgs e)
        {
            try
            {
                Session selItem = SelectItem();

                if (selItem == null)
                {//nullだった場合以下の処理を行わない
                    return;
                }

                string menuHeader = "ログアウトする";

                //ライセンス貸出認証時
                if (selItem.IsNetwork && selItem.LicenseType == LicenseType.Standalone)
                {
                    menuHeader = "ライセンスを返却する";
                }

                //ライセンスファイル認証の場合
                if (!selItem.IsNetwork)
                {
                    menuHeader = "ログアウトする";
                }

                ((MenuItem)lvSession.ContextMenu.Items[0]).Header = menuHeader;
            }
            catch (Exception ex)
            {
                SystemLog.WriteError("[ConsoleWindow] ContextMenuOpening : " + ex.ToString());
            }
        }

        /// <summary>
        /// Items[0] and Items[2] of the opened menu are visible only when
        /// BriteCommand.HasSessions(false) is true and a row is selected; otherwise both are
        /// collapsed.
        /// </summary>
        private void CmOnOpened(object sender, RoutedEventArgs e)
        {
            ContextMenu currentMenu = (ContextMenu)sender;
            MenuItem _itemMenu = (MenuItem)currentMenu.Items[2];
            MenuItem _itemMenu2 = (MenuItem)currentMenu.Items[0];

            if (Brite.BriteCommand.HasSessions(false))
            {
                Session selItem = SelectItem();

                if (selItem == null)
                {
                    _itemMenu.Visibility = Visibility.Collapsed;
                    _itemMenu2.Visibility = Visibility.Collapsed;
                    return;
                }

                _itemMenu.Visibility = Visibility.Visible;
                _itemMenu2.Visibility = Visibility.Visible;
            }
            else
            {
                _itemMenu.Visibility = Visibility.Collapsed;
                _itemMenu2.Visibility = Visibility.Collapsed;
            }
        }

        private void MnuClose_OnClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Dispatches on the menu item's Tag string, compared case-insensitively. "Session" and
        /// "Startup" open those folders through the shell, and "Reset" calls ResetSystem. A missing
        /// or empty Tag does nothing.
        /// </summary>
        private void MnuDebug_OnClick(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            var kind = item.Tag as string;
            if (kind.IsEmpty())
            {
                return;
            }
            if (kind.CompareNoCase("Session"))
            {
                Process.Start(NorneTia.Directory.Session);
                return;
            }
            if (kind.CompareNoCase("Startup"))
            {
                Process.Start(NorneTia.Directory.Startup);
                return;
            }
            if (kind.CompareNoCase("Reset"))
            {
                ResetSystem();
                return;
            }

        }

        private void ResetSystem()
        {
            foreach (var fname in FileUtil.FindFile(NorneTia.Directory.Session, "*.txt", false))
            {
            }
        }

        private void MnuInfo_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens a new modeless About window on every click.
            AboutWindow wnd = new AboutWindow();
            wnd.Show();
        }

        // タイマー
        private void TmOnTick(object sender, EventArgs e)
        {
            // Each tick re-reads the full session list and parses it into a SessionList before
            // branching.
            var listSession = Brite.BriteCommand.ListSessions();
            var ssList = SessionList.Parse(listSession);

            if (File.Exists(Path.Combine(NorneTia.Directory.Startup, "BriteAgent2.lnk")))
            {//Startupフォルダにエージェント起動ファイルが存在する場合
                // Only Standalone sessions with DeleteReservation set are forced out. All other
                // sessions fall through to the normal list refresh below.
                foreach (Session session in ssList.Items)
                {
                    //ライセンス形態がライセンス貸出の場合
                    if (session.LicenseType == LicenseType.Standalone)
                    {
                        //各セッションのDeleteReservationがTrueの場合
                        if (session.DeleteReservation)
                        {
                            // MessageBox.Show runs a modal message loop that would keep delivering
                            // Forms.Timer ticks. Stopping tm prevents this handler from
                            // re-entering while the dialog and the logout are in progress.
                            tm.Stop();
                            MessageBox.Show("システムを変更した為、" + session.AppName + "をログアウトします。", @"B-rite Runtime", MessageBoxButton.OK, MessageBoxImage.Question);
                            // 設定されているプロセスをすべて終了する。
                            for (int i = 0; i < session.ProcNameList.Count; ++i)
                            {
                                if (session.TheEndOfProcList[i])
                                {
                                    // プロセスを終了する
                                    KillProcess(session.ProcNameList[i], session.AppId);
                                }
                            }
                            //ログアウト処理
                            if (!InternetGetConnectedState(out _, 0) || !Brite.BriteCommand.PingToApi(false, session.ServerUrl))
                            {
                                ExportAuthFile(session);
                            }
                            else
                            {
                                BriteSessionClient.SessionCommandClient.SwitchAndLogout(session);
                            }
                            // The local session is deleted in both branches, including when the
                            // export dialog was cancelled.
                            Brite.BriteCommand.DeleteSession(session.DevKey, session.AppId);
                            tm.Start();
                        }
                    }
                }
            }
            else
            {//Startupフォルダにエージェント起動ファイルが存在しない場合
                //全てのセッションを調べて
                foreach (Session session in ssList.Items)
                {
                    //監視対象アプリケーションで、認証している場合
                    if (session.IsLicenseValid)
                    {
                        // Without the startup shortcut, every valid session has its flagged
                        // processes closed on each tick. The return below then skips the list
                        // refresh and the balloon handling entirely.
                        for (int i = 0; i < session.ProcNameList.Count; ++i)
                        {//監視対象アプリケーション終了アプリケーションか
                            //監視対象アプリケーション終了アプリケーションの場合
                            if (session.TheEndOfProcList[i])
                            {
                                // プロセスを終了する
                                KillProcess(session.ProcNameList[i], session.AppId);
                            }
                        }
                    }
                }
                return;
            }

            // The count label is updated even while the window is hidden.
            lblCnt.Text = ssList.Items.Count.ToString();
            foreach (Session session in ssList.Items)
            {
                // New sessions are always added, but UpdateView and CleanupView return early while
                // the window is hidden. A hidden window therefore gains rows but never drops or
                // refreshes them.
                if (!Exist(session))
                {
                    AddSession(session);
                }
                else
                {
                    UpdateView(session);
                }
            }
            CleanupView(ssList);

            // 監視対象アプリケーションからの認証結果を通知する
            if (ShareMemory.Exist("MonitoredApplication"))
            {
                // Expected message forms: "devKey appId" shows a success balloon, and "NoAuth
                // appName accountId" shows a failure balloon; for example, "NoAuth Foo u1" calls
                // BalloonFailure("Foo", "u1"). Splitting on single spaces means any value
                // containing a space changes the word count, and the message is dropped.
                string message = ShareMemory.ReadString("MonitoredApplication");
                if (message.Length > 0)
                {
                    // The block is cleared before parsing, so a message is handled once even when
                    // its format is not recognised.
                    ShareMemory.ClearString("MonitoredApplication");
                    string[] words = message.Split(' ');
                    if (words.Length == 2)
                    {
                        BalloonSuccess(words[0], words[1]);
                    }
                    if (words.Length == 3 && words[0] == "NoAuth")
                    {
                        BalloonFailure(words[1], words[2]);
                    }
                }
            }

            // バルーン表示要求ファイルを処理する
            string balloonDir = Const.BriteBalloonDir;
            string balloonPattern = Const.BriteBalloonFileNamePrefix + "*";
            // Each request file's app info is read before deletion, and the balloon is shown only
            // if the delete succeeds. A file that cannot be deleted is retried on the next tick
            // instead of showing the balloon again and again.
            List<string> balloonFiles = FileUtil.FindFile(balloonDir, balloonPattern, false);
            foreach (string fname in balloonFiles)
            {
                string[] appInfo = Balloon.GetAppInfo(fname);
                if (FileUtil.DeleteFile(Path.Combine(balloonDir, fname)))
                {
                    BalloonSuccess(appInfo[0], appInfo[1]);
                }
            }
        }

        // 認証成功のバルーンを表示する
        private void BalloonSuccess(string devKey, string appId)
        {
            if (_notifyIcon == null)
            {
                return;
            }
            string xml = Brite.BriteCommand.GetSession(devKey, appId);
            if (xml == null)
            {
                return;
            }
            Session ss = Session.ParseXmlString(xml);
            if (ss == null || ss.AppName == null || ss.User == null)
            {
                return;
            }
            _notifyIcon.BalloonTipTitle = "B-rite Runtime";
            _notifyIcon.BalloonTipText = ss.AppName + "の認証に成功しました。\n利用者ID: " + ss.User;
            _notifyIcon.BalloonTipIcon = Forms.ToolTipIcon.Info;
            _notifyIcon.ShowBalloonTip(10000);
        }

        // 認証失敗のバルーンを表示する
        private void BalloonFailure(string appName, string accountId)
        {
            _notifyIcon.BalloonTipTitle = "B-rite Runtime";
            _notifyIcon.BalloonTipText = appName + "の認証に失敗しました。\n利用者ID: " + accountId;
            _notifyIcon.BalloonTipIcon = Forms.ToolTipIcon.Warning;
            _notifyIcon.ShowBalloonTip(10000);
        }

        #region コンソール表示・非表示
        /// <summary>
        /// Re-sorts with reverse false, so the new row goes into place under the current column and
        /// direction.
        /// </summary>
        public void AddSession(Session ss)
        {
            lvSession.Items.Add(CreateViewItem(ss));
            SortListView(OrderBy, false);
        }

        // 有効アプリが存在するかどうかを確認する。
        public bool Exist(Session ss)
        {
            for (int i = 0; i < lvSession.Items.Count; ++i)
            {
                var item = (object[])lvSession.Items[i];
                var sess = (Session)item[0];
                if (ss.Same(sess))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///状態が変化したViewsを更新する。
        /// </summary>
        /// <param name="ss"></param>
        private void UpdateView(Session ss)
        {
            //非表示、または最小化している場合
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }
            for (int i = 0; i < lvSession.Items.Count; ++i)
            {
                var item = (object[])lvSession.Items[i];
                var sess = (Session)item[0];
                //DevKeyとAppIdが同じかどうか
                if (ss.Same(sess))
                {
                    SystemLog.WriteInfo("ConsoleWindow UpdateView 1:" + string.Format("{0},{1},{2},{3},{4}", ss.AppId, ss.IsLicenseValid, sess.IsLicenseValid, ss.LicenseType, sess.LicenseType));

                    // The flag is true when the mark shown in column [3] differs from the mark
                    // computed now. This catches a change in Ping alone, which the field
                    // comparisons below would miss.
                    bool markFlg = !((object[])lvSession.Items[i])[3].Equals(ValidMark(ss));
                    bool procFlg = false;
                    // Detects any change in process names. With equal counts, each new name must
                    // appear in the old list. For example, [a, b] against [b, a] is unchanged, and
                    // [a, a] against [a, b] also counts as unchanged because "a" is found in both.
                    if (ss.ProcNameList.Count.Equals(sess.ProcNameList.Count))
                    {
                        foreach (string tmpproc in ss.ProcNameList)
                        {
                            if (!sess.ProcNameList.Contains(tmpproc))
                            {
                                procFlg = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        procFlg = true;
                    }

                    if (ss.CanStandalone != sess.CanStandalone
                        || ss.IsLicenseValid != sess.IsLicenseValid
                        || ss.LicenseType != sess.LicenseType
                        || ss.TermDate != sess.TermDate
                        || procFlg
                        || markFlg
                        )
                    {
                        if (!ss.IsLicenseValid)
                        {
                            // 伝送エンジンの場合は同じユーザのうち監視対象アプリの最終利用者が終了したらすべての伝送エンジンリースを切る
                            if (ss.AppName == Const.WatcherApplicationName)
                            {
                                SessionCommandClient.LogoutAllWatcherSessions();
                            }
                        }
                        SystemLog.WriteInfo("ConsoleWindow UpdateView 2:");
                        // The new row holds the fresh Session at index 0, so later ticks compare
                        // against the latest state.
                        lvSession.Items[i] = CreateViewItem(ss);
                        SortListView(OrderBy, false);

                        break;
                    }
                }
            }
        }

        // 認証有効時は〇を、認証無効時は×を取得する
        private string ValidMark(Session ss)
        {
            string validMark;
            if (ss.LicenseType == LicenseType.Standalone)
            {  // ライセンス貸出の場合
                validMark = ss.IsLicenseValid ? "〇" : "×";
            }
            else
            {  // ライセンス貸出以外の場合
                if (ss.IsLicenseValid)
                {
                    validMark = ss.Ping ? "○" : "△";
                }
                else
                {
                    validMark = "×";
                }
            }
            return validMark;
        }

        /// <summary>
        /// Builds the row array read by the "[n]" column bindings: [0] Session, [1] app name with
        /// subscription, [2] user, [3] validity mark, [4] license type label, [5] TermDate, [6]
        /// process-end permission, [7] expiry date.
        /// </summary>
        private object[] CreateViewItem(Session ss)
        {
            SystemLog.WriteInfo("ConsoleWindow CreateViewItem 1:");
            //認証
            var validMark = ValidMark(ss);

            //プロセス終了
            string exProcFlg = ss.CanStandalone ? "許可" : "禁止";

            //有効期限
            string expireDate;
            // Non-Standalone sessions use a format with no date fields, so only the dashes and
            // separators appear instead of a date.
            expireDate = ss.ExpireDate.ToString((ss.LicenseType == LicenseType.Standalone) ? "yyyy/MM/dd" : "----/--/--");

            //ライセンス形態
            string licenseType;
            // Network takes precedence over borrow, and the remaining case is labelled standalone.
            // Within each case, a trial license gets the trial variant of the label.
            if (ss.isNetworkLicense())
            {
                if (ss.isTrialLicense())
                {
                    licenseType = "ネットワーク体験版";
                }
                else
                {
                    licenseType = "ネットワーク";
                }
            }
            else if (ss.isBorrowLicense())
            {
                if (ss.isTrialLicense())
                {
                    licenseType = "貸出体験版";
                }
                else
                {
                    licenseType = "貸出";
                }
            }
            else
            {
                if (ss.isTrialLicense())
                {
                    licenseType = "スタンドアロン体験版";
                }
                else
                {
                    licenseType = "スタンドアロン";
                }
            }

            //契約
            List<string> settingFiles = FileUtil.FindFile(MonitorSystem.AppFolder, "*.xml", false);
            string subscription = "";
            foreach (string fname in settingFiles)
            {
                MonitorSettings mSettings = MonitorSettings.Open(fname);
                if (mSettings != null && mSettings.AppId == ss.AppId)
                {
                    subscription = mSettings.Subscription;
                    break;
                }
            }

            //アプリ
            string appName = ss.AppName;
            // The subscription is appended after a space, so column [1] holds the app name alone
            // only when no subscription was found.
            if (!string.IsNullOrEmpty(subscription))
            {
                appName = appName + " " + subscription;
            }

            object[] row = new object[] { ss, appName, ss.User, validMark, licenseType, ss.TermDate.ToString("yyyy/MM/dd"), exProcFlg, expireDate };

            SystemLog.WriteInfo($"ConsoleWindow CreateViewItem 2: {validMark},{exProcFlg},{expireDate},{licenseType}");

            return row;
        }


        // 有効セッション以外
        private void CleanupView(SessionList ssList)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }
            for (int i = lvSession.Items.Count - 1; 0 <= i; --i)
            {
                var item = (object[])lvSession.Items[i];
                var sess = (Session)item[0];

                //ssListの中でsessを完全一致で探す。
                if (!ssList.Items.Any(ss => sess.DevKey.CompareNoCase(ss.DevKey) && sess.AppId.CompareNoCase(ss.AppId)))
                {
                    // Compares the displayed name in column [1], so this matches only a row whose
                    // displayed text equals WatcherApplicationName exactly.
                    if (item[1].ToString() == Const.WatcherApplicationName)
                    {
                        // 伝送エンジンの場合は最終監視対象アプリが終了する場合はすべての伝送エンジンが終了する。
                        SessionCommandClient.LogoutAllWatcherSessions();
                    }
                    lvSession.Items.RemoveAt(i);
                }
            }
        }
        public Session SelectItem()
        {
            // Only the first selected row is used. The method returns null when nothing is
            // selected, and every caller checks for that.
            IList selItems = lvSession.SelectedItems;
            if (0 == selItems.Count)
            {//未選択の場合
                return null;
            }
            var item = (object[])selItems[0];
            return (Session)item[0];
        }
        // タスクトレイ右クリックメニューの作成
        private void InitTasktrayContextMenu()
        {

            // Menu order: show dialog, separator, restart service. Adding the text "-" to a
            // ToolStrip item collection creates a separator.
            _contextMenu = new Forms.ContextMenuStrip();
            _showDialog = new Forms.ToolStripMenuItem();
            _showDialog.Text = @"ダイアログの表示";
            _showDialog.Click += ShowDialogOnClick;

            _restartService = new Forms.ToolStripMenuItem();
            _restartService.Text = @"サービスの再起動";
            _restartService.Click += RestartServiceOnClick;

            _notifyIcon.ContextMenuStrip = _contextMenu;
            _notifyIcon.ContextMenuStrip.Opening += ContextMenuStripOpening;
            _contextMenu.Items.Add(_showDialog);

            _contextMenu.Items.Add("-");
            _contextMenu.Items.Add(_restartService);

            ContextMenuStripSetting();
        }
        /// <summary>
        /// Applies the same first-use Hide() as the double-click handler, then refreshes the menu
        /// state.
        /// </summary>
        private void ContextMenuStripOpening(object sender, EventArgs e)
        {
            if (firstFlg)
            {
                this.Hide();
                firstFlg = false;
            }

            ContextMenuStripSetting();
        }

        private void ContextMenuStripSetting()
        {
        }

        private void ShowDialogOnClick(object sender, EventArgs e)
        {

            // Always brings the console forward, whatever its current visibility.
            ShowDialog(this);
        }

        /// <summary>
        /// Flow: require a selection, then check connectivity and ping the session's server. When
        /// offline, network-licensed sessions are refused and others go to auth-file export. When
        /// online, the user confirms, flagged processes are closed, and the session is cleared
        /// through SessionCommandClient.
        /// </summary>
        private void DeleteSession(object sender, EventArgs e)
        {
            //アプリ名と利用者名で。
            Session selItem = SelectItem();
            if (selItem == null)
            {
                MessageBox.Show(@"ログアウトするアプリを選択してください。", @"確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            //インターネット接続チェック
            var url = SelectItem().ServerUrl;
            // A null ServerUrl becomes an empty string before it is passed to PingToApi.
            if (url == null)
            {
                url = "";
            }

            if (!InternetGetConnectedState(out _, 0) || !Brite.BriteCommand.PingToApi(false, url))
            {//ネット利用不可またはAPI接続できない場合
                // Network-type sessions cannot be released without the license server, so the user
                // is told to connect instead of being offered an export.
                if (selItem.IsNetwork && selItem.LicenseType == LicenseType.Network)
                {
                    MessageBox.Show("ライセンスサーバと通信できません。" + "\nログアウトするには、お使いのコンピュータが" + "\nネットワークに接続されている必要があります。", @"確認", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //ライセンスファイル認証の場合
                ExportAuthFile(sender, e);
                return;
            }

            var res = MessageBox.Show(selItem.AppName + @"をログアウトしますか？" + "\n※次回のアプリケーション起動に認証が必要になります。", @"確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (res != MessageBoxResult.OK)
            {
                return;
            }

            // 設定されているプロセスをすべて終了する。
            for (int i = 0; i < selItem.ProcNameList.Count; ++i)
            {
                if (selItem.TheEndOfProcList[i])
                {
                    // プロセスを終了する
                    KillProcess(selItem.ProcNameList[i], selItem.AppId);
                }
            }
            // Runs only after the user confirms; the row itself is removed later by CleanupView on
            // a tick.
            SessionCommandClient.ClearSession(selItem);
        }

        /// <summary>
        /// Checks only machine connectivity, with no ping to a server, before asking for
        /// confirmation and clearing every session.
        /// </summary>
        private void DeleteAllSession(object sender, EventArgs e)
        {
            //インターネット接続チェック
            if (!InternetGetConnectedState(out _, 0))
            {//ネット利用不可の場合
                MessageBox.Show("ライセンスサーバと通信できません。" + "\nログアウトするには、お使いのコンピュータが" + "\nネットワークに接続されている必要があります。", @"確認", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var res = MessageBox.Show("全てのアプリをログアウトしますか?" + "\n※次回のアプリケーション起動に認証が必要になります。", @"確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (res != MessageBoxResult.OK)
            {
                return;
            }
            SessionCommandClient.ClearAllSessions();
        }

        private void ExportAuthFile(object sender, EventArgs e)
        {
            Session selItem = SelectItem();
            if (selItem == null)
            {
                MessageBox.Show("セッションをエクスポートするアプリを選択してください。", @"確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Sessions of Network license type with AuthFileType 0 are refused; every other
            // combination goes on to the save dialog.
            if (selItem.AuthFileType == 0 && (selItem.LicenseType == LicenseType.Network))
            {
                MessageBox.Show("このセッションはエクスポートできません。", @"確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            ExportAuthFile(selItem);
        }

        // 認証ファイルExport
        private void ExportAuthFile(Session item)
        {
            // Maps AuthFileType to the file extension: 1 gives "au2", 0 gives "au0", and any other
            // value gives "au4". For example, type 3 suggests "authfile.au4".
            var authFileType = "au4";
            if (item.AuthFileType == 1)
            {
                authFileType = "au2";
            }
            if (item.AuthFileType == 0)
            {
                authFileType = "au0";
            }

            Forms.SaveFileDialog sfd = new Forms.SaveFileDialog();
            sfd.Title = @"認証ファイルExport";

            //デフォルトのファイル名
            sfd.FileName = String.Format("authfile.{0}", authFileType);
            //ダイアログが閉じる前にファイル名の拡張子を自動的に付加する
            sfd.AddExtension = false;
            //[ファイルの種類]に表示される選択肢を指定する
            sfd.Filter = String.Format("{0}ファイル(*.{0})|*.{0}", authFileType);


            // The export text is fetched only after the user picks a path. An empty result is
            // treated as failure, and no file is written.
            if (sfd.ShowDialog() == Forms.DialogResult.OK)
            {
                var filePath = sfd.FileName;
                String str = BriteSessionClient.SessionCommandClient.ExportAuthFile(item.DevKey, item.AppId);
                if (str == String.Empty)
                {
                    MessageBox.Show("認証ファイルをExportできません。", @"確認", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // FileMode.Create replaces an existing file at the chosen path.
                using (FileStream file = new FileStream(filePath, FileMode.Create))
                using (StreamWriter sw = new StreamWriter(file))
                {
                    sw.Write(str);
                }
                
                MessageBox.Show("認証ファイルをエクスポートしました。" + "\n" + filePath, @"確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        // アプリを終了する
        private void TerminateApp(object sender, EventArgs e)
        {
            // Requires a selection, then refuses when any process entry is flagged false. Every
            // listed process is therefore closed when termination goes ahead.
            Session selItem = SelectItem();
            if (selItem == null)
            {
                MessageBox.Show("対象のアプリを選択してください。", @"確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // ValvaZaの滅多に変えない情報であり、認証情報ではないため、ローカルで判定
            if (selItem.TheEndOfProcList.Contains(false))
            {
                MessageBox.Show("指定されたアプリを終了させることはできません。", @"確認", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var res = MessageBox.Show(selItem.AppName + @"を終了しますか?", @"確認", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (res != MessageBoxResult.OK)
            {
                return;
            }

            // 設定されているプロセスをすべて終了する。
            for (int i = 0; i < selItem.ProcNameList.Count; ++i)
            {
                if (selItem.TheEndOfProcList[i])
                {
                    // プロセスを終了する
                    KillProcess(selItem.ProcNameList[i], selItem.AppId);
                }
            }

        }

        // 接続先を表示する。
        private void ApiInfo(object sender, EventArgs e)
        {
            // Shows the session's own ServerUrl, or _ApiUrl when that is null or empty.
            Session selItem = SelectItem();
            if (selItem == null)
            {
                MessageBox.Show("対象のアプリを選択してください。", @"確認", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string url = selItem.ServerUrl;
            if (string.IsNullOrEmpty(url))
            {
                url = _ApiUrl;
            }
            MessageBox.Show(url, @"接続先情報", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }



        private void MnuHelp_OnClick(object sender, EventArgs e)
        {
            // Opens OnlineHelpUrl through the shell's default handler.
            Process.Start(OnlineHelpUrl);
        }

        /// <summary>
        /// 表示要求ファイルが存在するときにダイアログを表示するイベントハンドラ
        /// </summary>
        private void Tm2OnTick(object sender, EventArgs e)
        {
            // Each show-request file brings the window up once, because the file is deleted after
            // showing.
            if (FileUtil.ExistsFile(Const.ConsoleDialogShow))
            {
                // 初起動時
                if (firstFlg)
                {
                    this.Hide();
                    firstFlg = false;
                }

                this.Visibility = Visibility.Visible;
                if (this.WindowState == System.Windows.WindowState.Minimized)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                }
                this.Activate();
                // Setting Topmost and then clearing it raises the window above other windows
                // without leaving it permanently on top.
                this.Topmost = true;  // important
                this.Topmost = false; // important

                FileUtil.DeleteFile(Const.ConsoleDialogShow);
            }
        }

        private void RestartServiceOnClick(object sender, EventArgs e)
        {
            // A relative file name, resolved against the process's current directory.
            Process.Start("manual_restart.bat");
        }

        // GridViewColumnHeader クリック イベントハンドラ
        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // Clicks outside a real column arrive with a null Column and are ignored. Otherwise
            // the column's binding path, for example "[3]", becomes the sort key.
            var gch = (GridViewColumnHeader)e.OriginalSource;
            //ヘッダーカラムじゃない部分をクリックした時とか
            if (null == gch.Column)
            {
                return;
            }

            var bind = (Binding)gch.Column.DisplayMemberBinding;
            SortListView(bind.Path.Path, true);
        }

        /// <summary>
        /// Copies the rows, sorts them, then clears and re-adds them, because rows are added
        /// directly rather than bound to a collection. With reverse true, clicking the current
        /// column flips direction and clicking a new column starts Ascending. For example, [2]
        /// Ascending clicked again becomes [2] Descending, and clicking [3] then gives [3]
        /// Ascending. Header texts are rewritten so only the sorted column carries ▲ or ▼.
        /// </summary>
        private void SortListView(string colName, bool reverse = false)
        {
            var items = new List<object>();

            for (int i = 0; i < lvSession.Items.Count; i++)
            {
                items.Add(lvSession.Items[i]);
            }

            //リバースフラグがTrueの場合
            if (reverse)
            {
                if (OrderBy == colName)
                {
                    if (OrderType == Forms.SortOrder.Ascending)
                    {
                        OrderType = Forms.SortOrder.Descending;
                    }
                    else
                    {
                        OrderType = Forms.SortOrder.Ascending;
                    }

                    items.Sort(new RowComparer(colName, OrderType));
                }
                else
                {
                    OrderType = Forms.SortOrder.Ascending;
                    items.Sort(new RowComparer(colName, OrderType));
                }
            }
            else
            {
                items.Sort(new RowComparer(colName, OrderType));
            }

            OrderBy = colName;
            lvSession.Items.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                lvSession.Items.Add(items[i]);
            }

            var direction = "";
            if (OrderType == Forms.SortOrder.Ascending)
            {
                direction = " ▲";
            }
            else
            {
                direction = " ▼";
            }

            //アプリ
            if (colName == "[1]")
            {
                var gridView = (GridView)lvSession.View;
                gridView.Columns[0].Header = "アプリ" + direction;
                gridView.Columns[1].Header = "ユーザー";
                gridView.Columns[2].Header = "認証";
                gridView.Columns[3].Header = "ライセンス形態";
                gridView.Columns[4].Header = "貸出期限";
                gridView.Columns[5].Header = "有効期限";
                return;
            }

            //ユーザー
            if (colName == "[2]")
            {
                var gridView = (GridView)lvSession.View;
                gridView.Columns[0].Header = "アプリ";
                gridView.Columns[1].Header = "ユーザー" + direction;
                gridView.Columns[2].Header = "認証";
                gridView.Columns[3].Header = "ライセンス形態";
                gridView.Columns[4].Header = "貸出期限";
                gridView.Columns[5].Header = "有効期限";
                return;
            }


            //認証
            if (colName == "[3]")
            {
                var gridView = (GridView)lvSession.View;
                gridView.Columns[0].Header = "アプリ";
                gridView.Columns[1].Header = "ユーザー";
                gridView.Columns[2].Header = "認証" + direction;
                gridView.Columns[3].Header = "ライセンス形態";
                gridView.Columns[4].Header = "貸出期限";
                gridView.Columns[5].Header = "有効期限";
                return;
            }

            //ライセンス形態
            if (colName == "[4]")
            {
                var gridView = (GridView)lvSession.View;
                gridView.Columns[0].Header = "アプリ";
                gridView.Columns[1].Header = "ユーザー";
                gridView.Columns[2].Header = "認証";
                gridView.Columns[3].Header = "ライセンス形態" + direction;
                gridView.Columns[4].Header = "貸出期限";
                gridView.Columns[5].Header = "有効期限";
                return;
            }
            


            //貸出期限
            if (colName == "[7]")
            {
                var gridView = (GridView)lvSession.View;
                gridView.Columns[0].Header = "アプリ";
                gridView.Columns[1].Header = "ユーザー";
                gridView.Columns[2].Header = "認証";
                gridView.Columns[3].Header = "ライセンス形態";
                gridView.Columns[4].Header = "貸出期限" + direction;
                gridView.Columns[5].Header = "有効期限";
                return;
            }

            //有効期限
            if (colName == "[5]")
            {
                var gridView = (GridView)lvSession.View;
                gridView.Columns[0].Header = "アプリ";
                gridView.Columns[1].Header = "ユーザー";
                gridView.Columns[2].Header = "認証";
                gridView.Columns[3].Header = "ライセンス形態";
                gridView.Columns[4].Header = "貸出期限";
                gridView.Columns[5].Header = "有効期限" + direction;
                return;
            }
        }


        // 引数文字列の値が小さい方が前
        private class RowComparer : IComparer<object>
        {
            /// <summary>
            /// These values are static, so each constructor call sets them for every RowComparer.
            /// </summary>
            private static string _ColName = "";
            private static int SortOrderModifier = 1;

            public RowComparer(string colName, Forms.SortOrder sortOrder)
            {
                _ColName = colName;
                if (sortOrder == Forms.SortOrder.Descending)
                {
                    SortOrderModifier = -1;
                }
                else if (sortOrder == Forms.SortOrder.Ascending)
                {
                    SortOrderModifier = 1;
                }
            }

            public int Compare(object x, object y)
            {
                int cmp = 0;

                var lx = (object[])x;
                var ly = (object[])y;

                //アプリ
                if (_ColName == "[1]")
                {
                    cmp = string.Compare(lx[1].ToString(), ly[1].ToString());
                }

                //ユーザー
                if (_ColName == "[2]")
                {
                    cmp = string.Compare(lx[2].ToString(), ly[2].ToString());
                }

                //認証
                if (_ColName == "[3]")
                {
                    cmp = string.Compare(lx[3].ToString(), ly[3].ToString());
                }

                //ライセンス形態
                if (_ColName == "[4]")
                {
                    cmp = string.Compare(lx[4].ToString(), ly[4].ToString());
                }

                //貸出期限
                if (_ColName == "[7]")
                {
                    cmp = string.Compare(lx[7].ToString(), ly[7].ToString());
                }

                //有効期限
                if (_ColName == "[5]")
                {
                    cmp = string.Compare(lx[5].ToString(), ly[5].ToString());
                }

                // Direction factor: with Descending the factor is -1, so a comparison of 1 becomes
                // -1.
                return cmp * SortOrderModifier;
            }
        }

        /// <summary>
        /// 指定したプロセス名のプロセスを終了する。メインプロセスにWM_Closeメッセージを送る。
        /// </summary>
        /// <param name="procName">プロセス名</param>
        private void KillProcess(string procName,string appId)
        {
            SystemLog.WriteInfo("[Console Window] KillProcess() 1: " + procName + " " + appId);
            Task.Factory.StartNew(() =>
            {
                //appIdから認証されているアプリケーションのフルパスを取得
                List<string> settingFiles = FileUtil.FindFile(MonitorSystem.AppFolder, "*.xml", false);
                String appPath = "";
                foreach (string fname in settingFiles)
                {
                    MonitorSettings mSettings = MonitorSettings.Open(fname);
                    if (mSettings != null && mSettings.AppId == appId)
                    {
                        appPath = mSettings.ExecutableFilePath;
                        break;
                    }
                }
                // Altキーで終了されてしまうのを防ぐに
                bool existAlternateWind = false;
                // GetProcessesByName matches the process name without the file extension.
                var processes = Process.GetProcessesByName(procName);
                foreach (var process in processes)
                {
                    //プロセス名とAPIが認証したアプリケーションのフルパスが同じ場合WM_Closeメッセージを送る
                    if (string.IsNullOrEmpty(appPath) || ProcessUtil.IsModule(process, appPath, false))
                    {
                        // A process without a main window cannot receive WM_CLOSE; it is flagged
                        // for the polling loop below.
                        if (process.MainWindowHandle == IntPtr.Zero)
                        {
                            existAlternateWind = true;
                        }
                        else
                        {
                            IntPtr handle = process.MainWindowHandle;
                            SetForegroundWindow(handle);

                            //システムにWindowの終了するようにメッセージを送る
                            SendMessage(handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                        }

                    }

                }

                if (existAlternateWind)
                {
                    DateTime start = DateTime.Now;
                    while (true)
                    {
                        var processes_ = Process.GetProcessesByName(procName);
                        // These checks cover all processes with the name, while the kill below
                        // still filters by appPath. The loop waits while any windowed process
                        // remains, for example one showing a save prompt. For example, with one
                        // windowed and one windowless process, it waits until the windowed one
                        // exits and then kills the windowless one on the next pass.
                        bool existsAlternateProc = processes_.Any(x => x.MainWindowHandle == IntPtr.Zero);
                        bool existsAlternateWind = processes_.Any(x => x.MainWindowHandle != IntPtr.Zero);
                        if (!existsAlternateProc && !existsAlternateWind)
                        {
                            break;
                        }
                        if (!existsAlternateWind && existsAlternateProc)
                        {
                            foreach (var process in processes_)
                            {
                                if (string.IsNullOrEmpty(appPath) || ProcessUtil.IsModule(process, appPath, false))
                                {
                                    process.Kill();
                                }
                            }
                        }
                        // Three-minute cap, so a window that never closes cannot keep the task
                        // looping forever.
                        if ((DateTime.Now - start) > TimeSpan.FromMinutes(3))
                        {
                            break;
                        }
                        // Sleeps a thread-pool thread, not the UI thread.
                        Thread.Sleep(1000);
                    }
                }
            });
        }
        #endregion
    }
}

/*
 * Runs the service's work. Start takes a single-instance mutex, initializes the API layer and the
 * app directory, restores saved sessions, launches twenty named-pipe command servers and then
 * starts the session system task. Each server task answers one text line per connection by passing
 * it to CommandServer.Execute under a shared lock, so commands run one at a time. Terminate sets
 * IsQuit, sends a shutdown line to every server through the same pipe, logs sessions out and
 * releases the mutex. Stop only logs sessions out and leaves the servers running.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Pipes;
using System.IO;
using System.Security.Principal;
using System.Threading;
using LandeNia.Component;
using CommonUtil;

namespace LandeNia
{
    public static class Procedure
    {
        //
        // 公開変数
        //

        public static bool IsQuit = false;

        //
        // Private 変数
        //

        private static Mutex mx = null;

        //
        // 公開パブリック
        //

        //処理を開始する
        public static void Start()
        {
            // A second copy finds the mutex held and ends the process with code 0 before any
            // session or pipe is touched.
            if (!CommonUtil.MutexUtil.CanStartup(ref mx, NorneTia.Const.ApplicationName))
            {
                Environment.Exit(0);
            }
            InitBrite();           // 初期化
            ProcessBrite();        // 処理開始
        }

        //サーバーのソケットを破棄してプログラムを｢フェードアウト｣させる。
        public static void Terminate()
        {
            IsQuit = true;
            // QuitServer runs before DestroySessions, so the shutdown lines reach the command
            // servers before sessions are logged out.
            QuitServer();
            DestroySessions();
            CommonUtil.MutexUtil.Release(mx);
        }

        //サーバーのソケットを破棄する。
        public static void Stop()
        {
            DestroySessions();
        }

        private static void DestroySessions()
        {
            var sessions = SessionService.GetActiveTokens();
            foreach (var sessionId in sessions)
            {
                NorneTia.Session session = SessionService.GetSession(sessionId);
                if (session != null)
                {
                    // A successful logout deletes the session. A failed one keeps the session but
                    // stores AloSDKLogoutCalled as true.
                    var ret = IxriTro.WebApi.Logout(sessionId, session.ServerUrl);
                    if (ret)
                    {
                        SessionService.Delete(session);
                    }
                    else
                    {
                        session.AloSDKLogoutCalled = true;
                        SessionService.Update(session);
                    }
                }
            }
        }

        //  初期化処理
        private static void InitBrite()
        {
            //  IxriTro初期化
            IxriTro.ApiConfig.Initialize();
            NorneTia.Util.CreateAppDirectory();
            CommonUtil.ThreadUtil.SetThreadPool(50, 100);
            NorneTia.Util.InitEmbeddedLoginWindow();
            IxriTro.WebApi.Initialize();
        }

        private static void ProcessBrite()
        {
            SessionService.Restore();
            StartCommandServer();
            SessionService.CreateSystemTask();
        }

        private static void StartCommandServer()
        {
            int serverId = 0;
            // Twenty tasks are started. This matches the pipe's limit of 20 instances in
            // ServerTask and the twenty shutdown lines sent by QuitServer.
            for (int i = 0; i < 20; i++)
            {
                Task.Factory.StartNew(()=>
                    {
                        // Interlocked.Increment on the captured counter gives each task a distinct
                        // id from 1 to 20, whatever order the tasks run in.
                        int id = Interlocked.Increment(ref serverId);
                        ServerTask(id);
                    });
            }
        }

        public class Busy
        {
            public bool IsRun;
        }

        /// <summary>
        /// Every CommandServer.Execute call locks this shared object, so only one command runs at a
        /// time across all server tasks.
        /// </summary>
        public static Busy g_Busy = new Busy();

        private static void ServerTask(int serverId)
        {
            NorneTia.SystemLog.Write($"Server-{serverId} started.");
            while (true)
            {
                // A new descriptor and pipe instance are built on each pass. The descriptor grants
                // the world SID read, write and synchronize access, and the current account full
                // control.
                PipeSecurity sec = new PipeSecurity();
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                sec.AddAccessRule(new PipeAccessRule(everyone, PipeAccessRights.ReadWrite | PipeAccessRights.Synchronize, System.Security.AccessControl.AccessControlType.Allow));
                using (var self = WindowsIdentity.GetCurrent())
                {
                    sec.AddAccessRule(new PipeAccessRule(self.User, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                }

                using (NamedPipeServerStream npss = new NamedPipeServerStream(
                    Brite.BriteCommand.PipeName,
                    PipeDirection.InOut,
                        20,
                    PipeTransmissionMode.Message,
                    PipeOptions.Asynchronous,
                    102400,
                    102400,
                    sec))
                {
                    npss.WaitForConnection();
                    StreamReader reader = new StreamReader(npss);
                    StreamWriter writer = new StreamWriter(npss);
                    writer.AutoFlush = true;
                    try
                    {
                        var r = reader.ReadLine();
                        // An empty or null line skips to the next pass, and the using block still
                        // disposes this pipe instance.
                        if (r.IsEmpty()) continue;
                        var words = r.Split(' ');
                        bool logEnable = true;
                        if (words.Length > 0)
                        {
                            // Ping, LicenseValid and ListSessions are kept out of the log, matched
                            // on the first word without regard to case. The same flag also hides
                            // their responses.
                            logEnable = !(Component.Command.Ping.Name).CompareNoCase(words[0]);
                            logEnable = logEnable && !(Component.Command.LicenseValid.Name).CompareNoCase(words[0]);
                            logEnable = logEnable && !(Component.Command.ListSessions.Name).CompareNoCase(words[0]);
                            if (logEnable)
                            {
                                NorneTia.SystemLog.Write($"Server-{serverId}<<{words[0]}");
                            }
                        }
                        // Only a whole line equal to NorneTiaDown, ignoring case, ends this task's
                        // loop, and no response is written for it.
                        if (r.CompareNoCase("NorneTiaDown"))
                        {
                            NorneTia.SystemLog.Write($"Server-{serverId} Quit!");
                            break;
                        }
                        string resp = string.Empty;
                        lock(g_Busy)
                        {
                            Component.CommandServer.Execute(r, out resp);
                        }
                        writer.Write(resp);
                        var rwords = resp.Split(' ');
                        if (rwords.Length > 0)
                        {
                            if (logEnable)
                            {
                                NorneTia.SystemLog.Write($"Server-{serverId}>>{rwords[0]}");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The stack trace is cut to 500 characters. After any error the loop goes
                        // on with a new pipe instance.
                        NorneTia.SystemLog.WriteError("Command Abort! : " + e.Message + ", " + e.StackTrace.Substring(0, Math.Min(e.StackTrace.Length, 500)));
                    }
                }
            }
        }

        private static void QuitServer()
        {
            for (int i = 0; i < 20; i++)
            {
                using (NamedPipeClientStream npcs = new NamedPipeClientStream(Brite.BriteCommand.PipeName))
                {
                    npcs.Connect(Brite.BriteCommand.ConnectTimeout);
                    StreamWriter writer = new StreamWriter(npcs);
                    writer.WriteLine("NorneTiaDown");
                    writer.Flush();
                }
            }
        }
    }
}

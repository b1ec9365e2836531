/*
 * Serves as the entry point for the service executable. In an interactive session with an option,
 * it installs, uninstalls, starts, stops or restarts the Windows service through ServiceController
 * and the managed installer. Without an option it returns at once. When the service control
 * manager launches it, it hands a ServiceMain to ServiceBase.Run. Stop and uninstall first clear
 * all sessions through the session client, while restart only logs them out and keeps them.
 */
using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

using System.IO;
using System.Reflection;

namespace LandeNia
{
    static class Program
    {
        static void Main(string[] args)
        {
            ServiceMain service = new ServiceMain();

            // UserInteractive is false when the service control manager starts the process, which
            // selects the ServiceBase.Run branch.
            if (Environment.UserInteractive)
            {
                if (args.Length <= 0)
                {
                    return;
                }
                else
                {
                    // Options are lower-cased, so /I matches /i. Any other option falls through
                    // and does nothing.
                    switch (args[0].ToLower())
                    {
                        case "/i":
                            {
                                //インストール
                                if (!ExistService(NorneTia.Const.ServiceName))
                                {
                                    try
                                    {
                                        NorneTia.SystemLog.Write("B-riteをインストールしています。");
                                        // Agent setup runs first, and then the service is
                                        // registered from this assembly's path. The service is
                                        // started right after a successful install.
                                        AgentUtil.Install();
                                        ManagedInstallerClass.InstallHelper(new String[] { Assembly.GetExecutingAssembly().Location });
                                        NorneTia.SystemLog.Write("B-riteのインストールが完了しました。");
                                        StartService(NorneTia.Const.ServiceName);
                                    }
                                    catch (Exception ex)
                                    {
                                        NorneTia.SystemLog.WriteError("B-riteをインストールできません。\r\n{0}", ex.Message);
                                    }
                                }
                                else
                                {
                                    NorneTia.SystemLog.WriteError("既にインストールされています。");
                                }
                            }
                            break;
                        case "/u":
                            {
                                //アンインストール
                                if (ExistService(NorneTia.Const.ServiceName))
                                {
                                    try
                                    {
                                        NorneTia.SystemLog.Write("B-riteをアンインストールしています。");
                                        // Sessions are cleared while the service is still
                                        // installed. Exit swallows its own errors, so a failed
                                        // clear does not stop the uninstall.
                                        Exit();
                                        AgentUtil.Uninstall();
                                        ManagedInstallerClass.InstallHelper(new String[] { "/u", Assembly.GetExecutingAssembly().Location });
                                        // Once the service is removed, the application data
                                        // directory is deleted too.
                                        CommonUtil.FileUtil.DeleteDirectory(NorneTia.Directory.ApplicationData);
                                        NorneTia.SystemLog.Write("B-riteのアンインストールが完了しました。");
                                    }
                                    catch (Exception ex)
                                    {
                                        NorneTia.SystemLog.WriteError("B-riteをアンインストールできません。\r\n{0}", ex.Message);
                                    }
                                }
                                else
                                {
                                    NorneTia.SystemLog.WriteError("インストールされていません。");
                                }
                            }
                            break;
                        case "/start":
                            StartService(NorneTia.Const.ServiceName);
                            break;
                        case "/stop":
                            Exit();         // セッションを切断する
                            StopService(NorneTia.Const.ServiceName);
                            break;
                        case "/restart":
                            Exit(false);    // セッションを維持する
                            RestartService(NorneTia.Const.ServiceName);
                            break;
                    }
                }
            }
            else
            {
                // ServiceBase.Run blocks until the service stops.
                ServiceBase.Run(service);
            }
        }

        private static bool ExistService(string serviceName)
        {
            // Service names are compared exactly, with case, against every installed service.
            return ServiceController.GetServices().Any(x => x.ServiceName == serviceName);
        }

        private static void StartService(string serviceName)
        {
            // Start, stop and restart do nothing when the service is not installed.
            if (ExistService(serviceName))
            {
                NorneTia.SystemLog.Write("B-riteを開始しています。");
                using ServiceController sc = new ServiceController(serviceName);

                // 既に開始している場合
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    NorneTia.SystemLog.Write("B-riteは既に開始しています。");
                    return;
                }
                try
                {
                    sc.Start();
                    NorneTia.SystemLog.Write("B-riteを開始しました。");
                }
                catch (Exception ex)
                {
                    NorneTia.SystemLog.WriteError("B-riteを開始できませんでした。\r\n{0}", ex.Message);
                }
            }
        }

        private static void StopService(string serviceName)
        {
            if (ExistService(serviceName))
            {
                NorneTia.SystemLog.Write("B-riteを停止しています。");
                using ServiceController sc = new ServiceController(serviceName);

                // 既に停止している場合
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    NorneTia.SystemLog.Write("B-riteは既に停止しています。");
                    return;
                }
                try
                {
                    sc.Stop();
                    NorneTia.SystemLog.Write("B-riteを停止しました。");
                }
                catch (Exception)
                {
                    // A failed stop is logged with plain Write and no exception text, unlike a
                    // failed start.
                    NorneTia.SystemLog.Write("B-riteを停止できません。");
                }
            }
        }

        private static void Exit(bool clearSessions = true)
        {
            try
            {
                // The API configuration is initialized in this separate process before the session
                // client is used, as the service itself does at startup.
                IxriTro.ApiConfig.Initialize();
                if (clearSessions)
                {
                    BriteSessionClient.SessionCommandClient.ClearAllSessions();
                }
                else
                {
                    BriteSessionClient.SessionCommandClient.LogoutAll();
                }
            }
            catch (Exception)
            {
            }
        }

        private static void RestartService(string serviceName)
        {
            if (ExistService(serviceName))
            {
                NorneTia.SystemLog.Write("B-riteを再起動しています。");
                using ServiceController sc = new ServiceController(serviceName);
                try
                {
                    // Stop and start share one 5000 ms budget measured with TickCount. For
                    // example, if stopping takes 1200 ms, the wait for Running gets the remaining
                    // 3800 ms.
                    int startTick = Environment.TickCount;

                    TimeSpan timeSpan = TimeSpan.FromMilliseconds(5000);

                    sc.Stop();
                    // WaitForStatus throws when the status is not reached in time, and the catch
                    // then logs that the restart could not be done.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeSpan);

                    int stopTick = Environment.TickCount;

                    timeSpan = TimeSpan.FromMilliseconds(5000 - (stopTick - startTick));

                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeSpan);
                }
                catch (Exception)
                {
                    NorneTia.SystemLog.Write("B-riteを再起動できません。");
                }
            }
        }
    }
}

/*
 * Runs the license-control Windows service. Each lifecycle callback logs a message and hands the
 * work to Procedure, and the Console methods let a host call the same handlers without the service
 * control manager.
 */
using System.ServiceProcess;
using LandeNia;

namespace LandeNia
{
    public partial class ServiceMain : ServiceBase
    {
        private const int SERVICE_ACCEPT_PRESHUTDOWN = 0x100;
        private const int SERVICE_CONTROL_PRESHUTDOWN = 0xf;

        public ServiceMain()
        {
            InitializeComponent();

            // サービス名をNorneTia.Const.ServiceNameに設定する。
            ServiceName = NorneTia.Const.ServiceName;
            // イベントログを参照する
            AutoLog = true;
            // シャットダウン出来る
            CanShutdown = true;
            // サービスの停止をサポートする
            CanStop = true;
        }

        protected override void OnCustomCommand(int command)
        {
            // The pre-shutdown control code is handled as a shutdown: it is logged, runs
            // OnShutdown, and returns without reaching the base handler.
            if (command == SERVICE_CONTROL_PRESHUTDOWN)
            {
                NorneTia.SystemLog.WriteEventLog(Message.ServicePreShutdown);
                this.OnShutdown();
                return;
            }
            base.OnCustomCommand(command);
        }

        protected override void OnShutdown()
        {
            NorneTia.SystemLog.WriteEventLog(Message.ServiceShutdown);
            Procedure.Terminate();
        }

        protected override void OnStart(string[] args)
        {
            NorneTia.SystemLog.WriteEventLog(Message.ServiceStart);
            Procedure.Start();
        }

        protected override void OnStop()
        {
            // Asks the service control manager for 2000 ms of extra time before Procedure.Stop
            // runs, so a slower stop can finish within the allowed wait.
            RequestAdditionalTime(2000);
            Procedure.Stop();
            ExitCode = 0;
        }

        public void OnStartConsole(string[] args)
        {
            OnStart(args);
        }

        public void OnStopConsole()
        {
            OnStop();
        }

        public void OnShutdownConsole()
        {
            OnShutdown();
        }
    }
}

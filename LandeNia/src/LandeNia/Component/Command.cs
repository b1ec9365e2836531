using CommonUtil;


namespace LandeNia.Component
{
    public struct CommandDefile
    {
        public string Name { get; set; }
        public int ArgCount { get; set; }

        public CommandDefile(string name, int cnt)
        {
            Name = name;
            ArgCount = cnt;
        }
    }

    public static class Command
    {
        public static CommandDefile Ping => new CommandDefile("Ping", 2);

        public static CommandDefile PingSession => new CommandDefile("PingSession", 1);

        public static CommandDefile GetVersion => new CommandDefile("GetVersion", 0);

        public static CommandDefile Echo => new CommandDefile("Echo", 1);

        public static CommandDefile RestoreSession => new CommandDefile("Restore", 6);

        public static CommandDefile DeviceInfo => new CommandDefile("DeviceInfo", 0);

        public static CommandDefile Login => new CommandDefile("Login", 10);

        public static CommandDefile Logout => new CommandDefile("Logout", 2);

        // セッションIDが不否
        public static CommandDefile LicenseValid => new CommandDefile("Ask", 1);

        // 端末IDとセッションIDを提示
        public static CommandDefile LicenseValidSession => new CommandDefile("AskS", 1);

        // オフラインでの起動が不可能かをを問い合わせ
        public static CommandDefile CanStandalone => new CommandDefile("CSA", 1);

        // オフライン起動に切り替える（朝イチのイレギュラー用）
        public static CommandDefile SwitchStandalone => new CommandDefile("SWLICSA", 2);

        public static CommandDefile SwitchNetwork => new CommandDefile("SWLICNIC", 1);

        public static CommandDefile LicenseType => new CommandDefile("LICTP", 1);

        // セッションを強制的に破棄する
        public static CommandDefile DeleteSession => new CommandDefile("DeleteSession", 3);

        public static CommandDefile SwitchApplication => new CommandDefile("SwitchApp", 6);

        public static CommandDefile HasSessions => new CommandDefile("ANY", 2);

        // セッションキーからセッション情報を取得する
        public static CommandDefile GetSession => new CommandDefile("GET", 3);

        public static CommandDefile ListSessions => new CommandDefile("LIST", 1);

        public static CommandDefile PutFile => new CommandDefile("PUTFILE", 4);

        public static CommandDefile ClearFiles => new CommandDefile("CLEARFILES", 2);

        public static CommandDefile ImportSession => new CommandDefile("ImportSession", 7);

        public static CommandDefile ExportSession => new CommandDefile("ExportSession", 3);

        public static CommandDefile SeedFile => new CommandDefile("SeedFile", 8);
    }
}

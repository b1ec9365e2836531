/*
 * Lists the commands as pairs of a name and an argument count. The name is the string form of the
 * command and may differ from the property name, as Restore for RestoreSession or Ask for
 * LicenseValid. Each property builds a new CommandDefine on every read, so changing a returned
 * copy never alters the table.
 */
using CommonUtil;


namespace LandeNia.Component
{
    /// <summary>
    /// A value type with settable properties, so its copies are independent: setting Name or
    /// ArgCount on one copy leaves the others unchanged.
    /// </summary>
    public struct CommandDefine
    {
        public string Name { get; set; }
        /// <summary>
        /// The number of arguments the command carries, from zero for GetVersion and DeviceInfo up
        /// to ten for Login.
        /// </summary>
        public int ArgCount { get; set; }

        public CommandDefine(string name, int argCount)
        {
            Name = name;
            ArgCount = argCount;
        }
    }

    public static class Command
    {
        public static CommandDefine Ping => new CommandDefine("Ping", 2);

        public static CommandDefine PingSession => new CommandDefine("PingSession", 1);

        public static CommandDefine GetVersion => new CommandDefine("GetVersion", 0);

        public static CommandDefine Echo => new CommandDefine("Echo", 1);

        public static CommandDefine RestoreSession => new CommandDefine("Restore", 6);

        public static CommandDefine DeviceInfo => new CommandDefine("DeviceInfo", 0);

        public static CommandDefine Login => new CommandDefine("Login", 10);

        public static CommandDefine Logout => new CommandDefine("Logout", 2);

        // セッションIDが不否
        public static CommandDefine LicenseValid => new CommandDefine("Ask", 1);

        // 端末IDとセッションIDを提示
        public static CommandDefine LicenseValidSession => new CommandDefine("AskS", 1);

        // オフラインでの起動が不可能かをを問い合わせ
        public static CommandDefine CanStandalone => new CommandDefine("CSA", 1);

        // オフライン起動に切り替える（朝イチのイレギュラー用）
        public static CommandDefine SwitchStandalone => new CommandDefine("SWLICSA", 2);

        public static CommandDefine SwitchNetwork => new CommandDefine("SWLICNIC", 1);

        public static CommandDefine LicenseType => new CommandDefine("LICTP", 1);

        // セッションを強制的に破棄する
        public static CommandDefine DeleteSession => new CommandDefine("DeleteSession", 3);

        public static CommandDefine SwitchApplication => new CommandDefine("SwitchApp", 6);

        /// <summary>
        /// These names are short upper-case codes rather than the property names: HasSessions is
        /// named ANY, GetSession GET, and ListSessions LIST.
        /// </summary>
        public static CommandDefine HasSessions => new CommandDefine("ANY", 2);

        // セッションキーからセッション情報を取得する
        public static CommandDefine GetSession => new CommandDefine("GET", 3);

        public static CommandDefine ListSessions => new CommandDefine("LIST", 1);

        public static CommandDefine PutFile => new CommandDefine("PUTFILE", 4);

        public static CommandDefine ClearFiles => new CommandDefine("CLEARFILES", 2);

        public static CommandDefine ImportSession => new CommandDefine("ImportSession", 7);

        public static CommandDefine ExportSession => new CommandDefine("ExportSession", 3);

        public static CommandDefine SeedFile => new CommandDefine("SeedFile", 8);
    }
}

/*
 * Registers and removes an autostart entry for the agent executable by creating or deleting a
 * fixed shortcut, BriteAgent2.lnk, in the startup folder. Install builds the shortcut through the
 * Windows Script Host COM object model, and Uninstall deletes the same path, so both sides must
 * keep the file name in step.
 */
using System;
using System.IO;

namespace LandeNia
{
    public static class AgentUtil
    {
        //
        // 公開メソッド
        //

        public static void Install()
        {
            InstallStartup(NorneTia.ModuleName.Agent);
        }

        public static void Uninstall()
        {
            UninstallStartup(NorneTia.ModuleName.Agent);
        }

        //
        // private メソッド
        //

        //スタートアップフォルダにショートカット作成
        private static void InstallStartup(string executableFile)
        {
            // A missing executable is skipped silently, so no shortcut is created and no error is
            // raised.
            if (!File.Exists(executableFile)) return;
            string folder = NorneTia.Directory.Startup;
            string link = Path.Combine(folder, "BriteAgent2.lnk");
            var shell =
                (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
            IWshRuntimeLibrary.IWshShortcut lnk = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(link);
            lnk.TargetPath = executableFile;
            lnk.Arguments = "";
            // The working directory comes from the service module's path, not from the agent's.
            lnk.WorkingDirectory = Path.GetDirectoryName(NorneTia.ModuleName.Service);
            lnk.WindowStyle = 7;
            lnk.Description = "B-rite エージェント";
            lnk.IconLocation = NorneTia.Const.IconFile + ",0";
            lnk.Save();
            //解放
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(lnk);
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
        }

        //スタートアップフォルダからショートカット削除
        private static void UninstallStartup(string executableFile)
        {
            string folder = NorneTia.Directory.Startup;
            string link = Path.Combine(folder, "BriteAgent2.lnk");
            CommonUtil.FileUtil.DeleteFile(link);
        }
    }
}

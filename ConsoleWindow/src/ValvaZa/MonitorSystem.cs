using System;
using System.IO;

namespace ValvaZa
{
    /// <summary>
    /// Static paths, names and version strings shared by the console.
    /// </summary>
    public class MonitorSystem
    {
        public static string SystemVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static string Copyright
        {
            get
            {
                System.Reflection.AssemblyCopyrightAttribute attribute = (System.Reflection.AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCopyrightAttribute));
                return attribute.Copyright;
            }
        }

        public static string AppFolder
        {
            get
            {
                // Under the common application data folder, so the path is the same for every user
                // on the machine.
                return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "PribedexWatcher\\AppMonitoring");
            }
        }

        public static string ProcessName
        {
            get
            {
                // Returned as a fixed literal, not derived from ModuleName.
                return "B-rite Watcher";
            }
        }

        public static string WindowProcessName
        {
            get
            {
                return "PribedexMw2";
            }
        }


        public static string ModuleName
        {
            get
            {
                // Both module paths depend on NorneTia.Directory.Root being set first.
                return System.IO.Path.Combine(NorneTia.Directory.Root, "PribedexWatcher.exe");
            }
        }

        public static string WindowModuleName
        {
            get
            {
                return System.IO.Path.Combine(NorneTia.Directory.Root, "PribedexMw2.exe");
            }
        }
    }
}

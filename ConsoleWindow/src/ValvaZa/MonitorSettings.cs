namespace ValvaZa
{
    // 監視対象のアプリケーション情報
    public class MonitorSettings
    {
        private const string Tag_Root = "MonitoringApplication";
        private const string Tag_DevKey = "開発キー";
        private const string Tag_AppId = "アプリケーションID";
        private const string Tag_AppName = "アプリケーション名";
        private const string Tag_Subscription = "サブスクリプション名";
        private const string Tag_ProcessName = "プロセス名";
        private const string Tag_ExecutableFilePath = "実行ファイルパス";

        public string Filename { get; set; } = string.Empty;
        public System.DateTime LastWriteTime { get; set; }

        public string Name { get; set; } = string.Empty;
        public string DevKey { get; set; } = string.Empty;
        public string AppId { get; set; } = string.Empty;
        public string AppName { get; set; } = string.Empty;
        public string Subscription { get; set; } = string.Empty;
        public string ProcessName { get; set; }
        public string ExecutableFilePath { get; set; }
        /// <summary>
        /// Removed is not read or written by the XML load, save or reload here.
        /// </summary>
        public bool Removed { get; set; } = false;

        // 対象とするアプリケーションのプロパティを読み込む
        public static MonitorSettings Open(string filename)
        {
            // Returns null when the file is missing or cannot be parsed, so callers must check
            // before use.
            return OpenXml(filename);
        }

        public override string ToString()
        {
            // Name comes from the file name without extension, not from the XML content.
            return Name ?? "";
        }

        // xmlファイルからロード.
        private static MonitorSettings OpenXml(string file)
        {
            try
            {
                if(!System.IO.File.Exists(file) )
                    return null;

                var element = new MonitorSettings();
                element.Filename = file;
                var xml = new System.Xml.XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities while
                // reading the file.
                xml.XmlResolver = null;
                xml.Load(file);
                // A missing element yields an empty string rather than null, so a partial file
                // still loads.
                element.DevKey = xml.SelectSingleNode("MonitoringApplication/開発キー")?.InnerText ?? string.Empty;
                element.AppId = xml.SelectSingleNode("MonitoringApplication/アプリケーションID")?.InnerText ?? string.Empty;
                element.AppName = xml.SelectSingleNode("MonitoringApplication/アプリケーション名")?.InnerText ?? string.Empty;
                element.Subscription = xml.SelectSingleNode("MonitoringApplication/サブスクリプション名")?.InnerText ?? string.Empty;
                element.ProcessName = xml.SelectSingleNode("MonitoringApplication/プロセス名")?.InnerText ?? string.Empty;
                element.ExecutableFilePath = xml.SelectSingleNode("MonitoringApplication/実行ファイルパス")?.InnerText ?? string.Empty;
                // Example: "C:\x\Foo.xml" gives Name "Foo".
                element.Name = System.IO.Path.GetFileNameWithoutExtension(file);
                element.LastWriteTime = System.IO.File.GetLastWriteTime(file);
                return element;
            }
            catch (System.Exception)
            {
                // Any read or parse error is reported only as a null result.
                return null;
            }
        }

        public string ToXmlString()
        {
            // Element names must match the paths read in OpenXml, or a saved file will not load
            // back.
            var element = new System.Xml.Linq.XElement(
                Tag_Root,

                new System.Xml.Linq.XElement(Tag_DevKey, this.DevKey),
                new System.Xml.Linq.XElement(Tag_AppId, this.AppId),
                new System.Xml.Linq.XElement(Tag_AppName, this.AppName),
                new System.Xml.Linq.XElement(Tag_Subscription, this.Subscription),
                new System.Xml.Linq.XElement(Tag_ProcessName, this.ProcessName),
                new System.Xml.Linq.XElement(Tag_ExecutableFilePath, this.ExecutableFilePath)
                );

            return element.ToString();
        }

        // リロード
        public void Reload()
        {
            // On failure the current values are kept unchanged; Filename, Name and Removed are
            // never touched.
            var setting = OpenXml(this.Filename);
            if (setting == null)
                return;
            this.ExecutableFilePath = setting.ExecutableFilePath;
            this.ProcessName = setting.ProcessName;
            this.AppId = setting.AppId;
            this.AppName = setting.AppName;
            this.Subscription = setting.Subscription;
            this.DevKey = setting.DevKey;
            // Reads the timestamp again after loading, so it can differ from the copy's if the
            // file changed meanwhile.
            this.LastWriteTime = System.IO.File.GetLastWriteTime(this.Filename);
        }
    }
}

namespace ConsoleWindow.Properties
{
    /// <summary>
    /// 埋め込みリソース (トレイアイコンは空白のプレースホルダー)
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each read builds a new Icon from the manifest stream.
        /// </summary>
        internal static System.Drawing.Icon brite_runtime_2 => new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("ConsoleWindow.Properties.brite_runtime_2.ico"));
    }
}

namespace Tool.AutoUpdate
{
    internal class Constants
    {
        /// <summary>
        ///     检查更新地址：域名与版本之间
        /// </summary>
        internal const string UpgradeQuery = "/upgrade.xml?version=";

        /// <summary>
        ///     目录条目，不解压
        /// </summary>
        internal const string FolderSuffix = "/";

        /// <summary>
        ///     更新程序自身的文件
        /// </summary>
        internal const string UpdaterFile = "Tool.AutoUpdate.dll";
    }
}

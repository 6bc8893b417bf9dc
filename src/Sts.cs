namespace Tool.AutoUpdate
{
    internal class Sts
    {
        /// <summary>
        ///     检查更新地址：域名与版本之间
        /// </summary>
        internal const string Lp = "/upgrade.xml?version=";

        /// <summary>
        ///     目录条目，不解压
        /// </summary>
        internal const string Zv = "/";

        /// <summary>
        ///     更新程序自身的文件
        /// </summary>
        internal const string Jc = "Tool.AutoUpdate.dll";

        /// <summary>
        ///     更新程序自身的文件
        /// </summary>
        internal const string Zd = "Tool.AutoUpdate.dll";
    }
}

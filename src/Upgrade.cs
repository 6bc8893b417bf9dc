namespace Tool.AutoUpdate
{
    internal class Upgrade
    {
        /// <summary>
        ///     新版本
        /// </summary>
        public decimal Version { get; set; }

        /// <summary>
        ///     更新包地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        ///     更新包MD5
        /// </summary>
        public string Md5 { get; set; }
    }
}

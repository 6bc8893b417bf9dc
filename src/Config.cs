/*
 * Holds the program's base directory, which serves as the download and extraction root.
 */
using System;

namespace Tool.AutoUpdate
{
    internal class Config
    {
        /// <summary>
        ///     程序所在目录，以分隔符结尾
        /// </summary>
        internal static readonly string Root = AppDomain.CurrentDomain.BaseDirectory;
    }
}

/*
 * Carries a list of update server addresses and the current version, held as a decimal.
 */
using System.Collections.Generic;

namespace Tool.AutoUpdate
{
    /// <summary>
    /// Domains starts as null until a caller assigns a list.
    /// </summary>
    internal class ParamModel
    {
        /// <summary>
        ///     更新服务器地址
        /// </summary>
        public List<string> Domains { get; set; }

        /// <summary>
        ///     当前版本
        /// </summary>
        public decimal Version { get; set; }
    }
}

/*
 * Asks the given domains for an upgrade and, only when it is newer than the installed version,
 * downloads it beside the program, checks its MD5, unpacks it into the program folder and deletes
 * the archive. Returns 0 when current or updated, and 1 on bad usage or a failed download or hash
 * check.
 */
using System;
using System.IO;
using System.Linq;

namespace Tool.AutoUpdate
{
    internal class Program
    {
        /// <summary>
        ///     检查更新，下载、校验并解压更新包
        /// </summary>
        /// <param name="args">当前版本 域名 [域名 ...]</param>
        internal static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: dotnet Tool.AutoUpdate.dll <installed version> <domain> [<domain> ...]");
                return 1;
            }

            // The first argument must parse as a decimal, and every later argument is a domain to
            // try.
            var param = new ParamModel { Version = decimal.Parse(args[0]), Domains = args.Skip(1).ToList() };
            var upgrade = Utility.GetUpgrade(param);
            // An equal version counts as current, so an offered 1.0 against an installed 1.0 exits
            // with 0.
            if (upgrade == null || upgrade.Version <= param.Version)
            {
                Console.WriteLine("Up to date.");
                return 0;
            }

            var file = Config.Root + "upgrade.zip";
            if (!Utility.DownloadFile(upgrade.Url, file, p => Console.Write($"\r{p}%")) ||
                !Utility.IsEquals(Utility.FileMd5(file), upgrade.Md5))
            {
                Console.WriteLine(Environment.NewLine + "Download failed or MD5 does not match.");
                File.Delete(file);
                return 1;
            }

            Utility.Decompression(file, Config.Root);
            File.Delete(file);
            Console.WriteLine(Environment.NewLine + $"Updated to {upgrade.Version}.");
            return 0;
        }
    }
}

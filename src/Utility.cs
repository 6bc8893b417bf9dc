/*
 * Static helpers for an auto-update flow: finding an upgrade description, downloading files,
 * hashing them and unpacking archives. GetUpgrade tries each domain in turn through
 * GetUpgradeFrom, which fetches XML and hands it to ReadXml to fill an Upgrade by reflection.
 * DownloadFile streams a URL to disk and reports progress. FileMd5 and IsEquals support hash
 * comparison. Decompression extracts an archive under a base folder. The only outside state read
 * is Config.Root and the values in Constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace Tool.AutoUpdate
{
    internal class Utility
    {
        /// <summary>
        ///     解压文件
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="extractPath"></param>
        internal static void Decompression(string zipPath, string extractPath)
        {
            // Appending a separator before normalising makes the prefix check reject siblings, so
            // with base "out" a path under "out2" does not match "out/".
            var basePath = Path.GetFullPath(extractPath + Path.DirectorySeparatorChar);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                basePath += Path.DirectorySeparatorChar;
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Read))
            {
                // Entries whose full name ends with Constants.FolderSuffix are skipped; every
                // other entry gets its parent folders created before extraction, overwriting
                // existing files.
                foreach (var entry in archive.Entries)
                    if (!entry.FullName.EndsWith(Constants.FolderSuffix, StringComparison.OrdinalIgnoreCase))
                    {
                        // When the updater file already exists under Config.Root, the archive's
                        // copy is not written over it but redirected under a "Tem" prefix.
                        if (entry.FullName.EndsWith(Constants.UpdaterFile, StringComparison.OrdinalIgnoreCase) &&
                            File.Exists(Config.Root + Constants.UpdaterFile))
                        {
                            // "Tem" is joined to the entry name with no separator, so entry
                            // "a/b.exe" lands at extractPath/Tema/b.exe.
                            var path = Path.GetFullPath(extractPath + Path.DirectorySeparatorChar + "Tem" + entry.FullName);
                            // Entries resolving outside basePath, for example through "..", are
                            // silently skipped rather than failing the whole extraction.
                            if (!IsInsideFolder(path, basePath))
                                continue;
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            entry.ExtractToFile(path, true);
                        }
                        else
                        {
                            var path = Path.GetFullPath(extractPath + Path.DirectorySeparatorChar + entry.FullName);
                            if (!IsInsideFolder(path, basePath))
                                continue;
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                            entry.ExtractToFile(path, true);
                        }
                    }
            }
        }

        /// <summary>
        /// The check is case-insensitive, and the length test rejects basePath itself, so only
        /// strict descendants pass.
        /// </summary>
        private static bool IsInsideFolder(string path, string basePath)
        {
            return path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) &&
                   path.Length > basePath.Length;
        }

        internal static Upgrade GetUpgrade(ParamModel param)
        {
            // Trailing slashes or backslashes are trimmed before UpgradeQuery and the version are
            // appended, so "host/" and "host" give the same URL.
            foreach (var url in param.Domains.Select(p =>
                $"{p.TrimEnd('\\', '/')}{Constants.UpgradeQuery}{param.Version}"))
            {
                // The first domain that yields a parsed Upgrade wins; null means every domain
                // failed.
                var upgrade = GetUpgradeFrom(url);
                if (upgrade != null)
                    return upgrade;
            }

            return null;
        }

        /// <summary>
        /// Blocks on .Result. A non-success status, a blank body, or any exception, including
        /// malformed XML or a SetValue type mismatch inside ReadXml, all become null.
        /// </summary>
        private static Upgrade GetUpgradeFrom(string url)
        {
            try
            {
                using var client = new HttpClient();
                using var response = client.GetAsync(url).Result;
                if (!response.IsSuccessStatusCode)
                    return null;

                var xml = response.Content.ReadAsStringAsync().Result;
                if (string.IsNullOrWhiteSpace(xml))
                    return null;

                return ReadXml(xml);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only the first Upgrade element is read. Child element names must match property names
        /// exactly, including case, and when a name repeats the first occurrence is used.
        /// Properties with no matching element keep their default values.
        /// </summary>
        private static Upgrade ReadXml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var upgrade = doc.GetElementsByTagName("Upgrade");
            if (upgrade.Count > 0)
            {
                var childNodes = upgrade[0].ChildNodes;
                var listkeyValues = new List<KeyValue>();
                foreach (XmlNode childNode in childNodes)
                {
                    var key = childNode.Name;
                    var val = childNode.InnerText;
                    listkeyValues.Add(new KeyValue { Key = key, Value = val });
                }

                var model = new Upgrade();
                foreach (var pr in model.GetType().GetProperties())
                {
                    var name = pr.Name;
                    var kv = listkeyValues.FirstOrDefault(p => string.Equals(name, p.Key));
                    if (kv != null)
                        if (pr.PropertyType == typeof(bool))
                        {
                            // Only "true" in any case gives true; every other text gives false.
                            pr.SetValue(model,
                                string.Equals(kv.Value, "true", StringComparison.OrdinalIgnoreCase));
                        }
                        else if (pr.PropertyType == typeof(decimal))
                        {
                            // A failed parse leaves value at 0, so unparseable text sets the
                            // property to 0 rather than throwing.
                            decimal.TryParse(kv.Value ?? "0", out var value);
                            pr.SetValue(model, value);
                        }
                        else
                        {
                            // Any other property type receives the raw string.
                            pr.SetValue(model, kv.Value);
                        }
                }

                return model;
            }

            return null;
        }

        /// <summary>
        /// Returns null for a missing file, otherwise a 32-character lowercase hex digest.
        /// </summary>
        internal static string FileMd5(string fileName)
        {
            if (!File.Exists(fileName))
                return null;
            var md5 = new MD5CryptoServiceProvider();
            var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            var buffer = md5.ComputeHash(fs);
            fs.Close();
            var sb = new StringBuilder();
            foreach (var t in buffer)
                sb.Append(t.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Either argument being null gives false, even when both are null.
        /// </summary>
        internal static bool IsEquals(string s1, string s2)
        {
            if (s1 == null || s2 == null)
                return false;
            return string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the response in 4 KB chunks, pausing 10 ms after each read, and writes each chunk
        /// straight to a file that is created or truncated.
        /// </summary>
        internal static bool DownloadFile(string url, string filename, Action<int> action)
        {
            long current = 0;
            var buffer = new byte[1024 * 4];
            HttpWebResponse response = null;
            FileStream fs = null;
            Stream stream = null;
            try
            {
                //开始远程连接
                var request = WebRequest.Create(url);
                response = (HttpWebResponse)request.GetResponse();
                //获取文件长度
                var fileTotalLength = response.ContentLength;
                //获取响应流
                stream = response.GetResponseStream();
                //创建要保存到的文件流
                fs = new FileStream(filename, FileMode.Create);
                //读取第一段内容
                if (stream != null)
                {
                    int length;
                    while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Thread.Sleep(10);
                        current = length + current;
                        //将内容写入到本地文件中,每循环一次写一次
                        fs.Write(buffer, 0, length);
                        //计算进度条的百分比
                        var percent = (int)((float)current / fileTotalLength * 100);
                        // When ContentLength is unknown (-1) or 0, no progress is reported. For
                        // example, 8192 of 16384 bytes reports 50.
                        if (fileTotalLength > 0)
                            action?.Invoke(percent);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure returns false, and the finally block still releases the file, stream
                // and response.
                return false;
            }
            finally
            {
                fs?.Close();
                fs?.Dispose();
                stream?.Close();
                stream?.Dispose();
                response?.Close();
                response?.Dispose();
            }

            // Success depends only on the file existing. The downloaded length is never compared
            // with ContentLength.
            return File.Exists(filename);
        }
    }
}

/*
 * Unit tests for the update helpers, each run against a throwaway temp folder and, where needed, a
 * local HTTP server. They pin down the domain fallback order in GetUpgrade, download success,
 * failure on 404 or a truncated body, MD5 comparison including a missing file, and how extraction
 * handles folders, escaping paths and the updater's own file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tool.AutoUpdate.Tests
{
    public class UtilityTests
    {
        internal static string NewFolder()
        {
            // Each call creates a new, uniquely named empty directory under the system temp
            // folder.
            return Directory.CreateTempSubdirectory().FullName;
        }

        /// <summary>
        /// Builds a zip in a fresh folder whose entries each contain their own name as text, so
        /// extracted content shows which entry produced it.
        /// </summary>
        internal static string Zip(params string[] entries)
        {
            var zip = Path.Combine(NewFolder(), "p.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (var name in entries)
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(name);
            }

            return zip;
        }

        [Fact]
        public void GetUpgrade_ReadsUpgradeFromFirstDomainThatAnswers()
        {
            // Disposing at once leaves a URL that nothing listens on, so the first domain fails to
            // connect.
            var dead = new TestServer();
            dead.Dispose();
            using (var server = new TestServer())
            {
                server.Files["/b/upgrade.xml?version=1.5"] =
                    Encoding.UTF8.GetBytes("<Upgrade><Version>2.5</Version><Url>u</Url><Md5>m</Md5></Upgrade>");
                // Domains are tried in order: the dead server, then a 404 under /a, then /b/,
                // which answers. The trailing slash must not produce a double slash in the request
                // path.
                var domains = new List<string> { dead.Url, server.Url + "/a", server.Url + "/b/" };

                var upgrade = Utility.GetUpgrade(new ParamModel { Version = 1.5m, Domains = domains });

                Assert.Equal((2.5m, "u", "m"), (upgrade.Version, upgrade.Url, upgrade.Md5));
            }
        }

        [Fact]
        public void GetUpgrade_ReplyWithoutUpgrade_ReturnsNull()
        {
            using (var server = new TestServer())
            {
                // The reply is XML but its root is not Upgrade, so no upgrade is returned.
                server.Files["/upgrade.xml?version=1"] = Encoding.UTF8.GetBytes("<Other><Version>2</Version></Other>");

                Assert.Null(Utility.GetUpgrade(new ParamModel { Version = 1m, Domains = new List<string> { server.Url } }));
            }
        }

        [Fact]
        public void DownloadFile_WritesFileAndReportsProgressTo100()
        {
            var body = new byte[10000];
            // A seeded Random gives the same 10000 bytes on every run.
            new Random(1).NextBytes(body);
            var file = Path.Combine(NewFolder(), "p.zip");
            var percents = new List<int>();
            using (var server = new TestServer())
            {
                server.Files["/p.zip"] = body;

                Assert.True(Utility.DownloadFile(server.Url + "/p.zip", file, percents.Add));
            }

            Assert.Equal(body, File.ReadAllBytes(file));
            Assert.Equal(100, percents[percents.Count - 1]);
        }

        [Fact]
        public void DownloadFile_NotFoundOrCutOff_ReturnsFalse()
        {
            using (var server = new TestServer())
            {
                // A 404 reply yields false, and a null progress callback is accepted.
                Assert.False(Utility.DownloadFile(server.Url + "/p.zip", Path.Combine(NewFolder(), "p.zip"), null));
            }

            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            // Reads the request, then promises 9 bytes but sends only 3 and closes, simulating a
            // cut-off download.
            Task.Run(() =>
            {
                using (var client = tcp.AcceptTcpClient())
                {
                    client.GetStream().Read(new byte[4096]);
                    client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 9\r\n\r\nabc"));
                }
            });

            Assert.False(Utility.DownloadFile($"http://{tcp.LocalEndpoint}/p.zip", Path.Combine(NewFolder(), "p.zip"), null));
            tcp.Stop();
        }

        [Fact]
        public void FileMd5_MatchesPublishedMd5IgnoringCase()
        {
            var file = Path.Combine(NewFolder(), "p.zip");
            File.WriteAllText(file, "abc");

            Assert.True(Utility.IsEquals(Utility.FileMd5(file), "900150983CD24FB0D6963F7D28E17F72"));
        }

        [Fact]
        public void FileMd5_MissingFile_MatchesNothing()
        {
            var md5 = Utility.FileMd5(Path.Combine(NewFolder(), "none.zip"));

            Assert.Null(md5);
            // A null hash equals nothing, not even null, so a missing download never passes the
            // check.
            Assert.False(Utility.IsEquals(md5, null));
        }

        [Fact]
        public void Decompression_ExtractsEntriesIntoFolder()
        {
            var target = NewFolder();

            Utility.Decompression(Zip("a.txt", "lib/b.txt"), target);

            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("lib/b.txt", File.ReadAllText(Path.Combine(target, "lib", "b.txt")));
        }

        [Fact]
        public void Decompression_SkipsFoldersAndOutsideEntries_RenamesOwnFile()
        {
            var target = Directory.CreateDirectory(Path.Combine(NewFolder(), "app")).FullName;
            // Precondition: the updater file exists beside the test assembly.
            Assert.True(File.Exists(Config.Root + Constants.UpdaterFile));

            Utility.Decompression(Zip("sub/", "Tool.AutoUpdate.dll", "../x"), target);

            // Only the renamed updater dll remains, because the folder entry "sub/" and "../x",
            // which points above the target, are not extracted.
            Assert.Equal(new[] { Path.Combine(target, "TemTool.AutoUpdate.dll") }, Directory.GetFileSystemEntries(target));
            Assert.False(File.Exists(Path.Combine(target, "..", "x")));
        }
    }
}

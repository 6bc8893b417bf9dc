/*
 * Runs the updater end to end against a local server. It checks that an equal version or a wrong
 * hash installs nothing, and that a newer package with its true MD5 is unpacked into the program
 * folder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Tool.AutoUpdate.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Main_InstallsNewerPackageWhoseMd5Matches()
        {
            // A random entry name keeps the extracted file from clashing with anything already in
            // the program folder.
            var name = Guid.NewGuid().ToString("N") + ".txt";
            var package = File.ReadAllBytes(UtilityTests.Zip(name));
            var md5 = Convert.ToHexString(MD5.HashData(package));
            using (var server = new TestServer())
            {
                server.Files["/package.zip"] = package;
                void Offer(string version, string hash) =>
                    server.Files["/upgrade.xml?version=1.0"] = Encoding.UTF8.GetBytes(
                        $"<Upgrade><Version>{version}</Version><Url>{server.Url}/package.zip</Url><Md5>{hash}</Md5></Upgrade>");

                Offer("1.0", md5);
                Assert.Equal(0, Program.Main(new[] { "1.0", server.Url }));
                Assert.False(File.Exists(Config.Root + name));

                // A newer version with a different hash must be rejected before anything is
                // unpacked.
                Offer("2.0", new string('0', 32));
                Assert.Equal(1, Program.Main(new[] { "1.0", server.Url }));
                Assert.False(File.Exists(Config.Root + name));

                Offer("2.0", md5);
                Assert.Equal(0, Program.Main(new[] { "1.0", server.Url }));
                Assert.Equal(name, File.ReadAllText(Config.Root + name));
            }

            // The extracted file is removed here, and the archive must already be gone because
            // Main deletes it after each download.
            File.Delete(Config.Root + name);
            Assert.False(File.Exists(Config.Root + "upgrade.zip"));
        }
    }
}

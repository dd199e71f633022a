/*
 * Runs the CLI through TestSupport.Run against PLC folders under the temporary directory, one
 * address per test so leftovers never cross tests. It covers downloads from a directory and from a
 * zip of it, a digest mismatch, both write strategies, and a PLC locked by another factory,
 * checking exit codes and logged output.
 */
namespace AX.Simatic.PLCLoader.CLI.Tests
{
    using System.IO;
    using System.IO.Compression;

    using AX.Simatic.Loader.Download;
    using Xunit;

    using static TestSupport;

    public class DownloadTests
    {
        [Fact]
        public void DownloadsADirectoryAndASimaticApp()
        {
            var loadable = Loadable(("main.bin", "program"), ("data.bin", "values"));
            var plc = Plc("127.0.0.11");

            var (exitCode, output) = Run("-t", "127.0.0.11", "-i", loadable, "-r", "--default-server-interface", "-l", "Debug", "--accept-security-disclaimer");

            Assert.Equal(0, exitCode);
            // FilesIn sorts ordinally, so uppercase SHA256SUMS precedes the lowercase names.
            Assert.Equal(new[] { "SHA256SUMS", "data.bin", "main.bin" }, FilesIn(plc));
            Assert.Contains("Downloaded the default OPC UA server interface to 127.0.0.11.", output);
            Assert.Contains("Restarted the PLC at 127.0.0.11.", output);
            // Three, not two: SHA256SUMS is skipped by verification but still written and counted.
            Assert.Contains("Downloaded 3 files to 127.0.0.11.", output);

            var simaticApp = loadable + ".simaticapp";
            // The archive lies beside the folder, and its entry names, relative to the folder,
            // match those in SHA256SUMS.
            ZipFile.CreateFromDirectory(loadable, simaticApp);
            plc = Plc("127.0.0.12");

            Assert.Equal(0, Run("-t", "127.0.0.12", "-i", simaticApp, "--accept-security-disclaimer").exitCode);
            Assert.Equal(new[] { "SHA256SUMS", "data.bin", "main.bin" }, FilesIn(plc));
        }

        [Fact]
        public void AChangedFileFailsVerificationUnlessItIsSkipped()
        {
            var loadable = Loadable(("main.bin", "program"), ("data.bin", "values"));
            // Changed after Loadable hashed it, so the listed digest no longer matches.
            File.WriteAllText(Path.Combine(loadable, "data.bin"), "changed");
            var plc = Plc("127.0.0.13");

            var (exitCode, output) = Run("-t", "127.0.0.13", "-i", loadable, "--accept-security-disclaimer");

            Assert.Equal(1, exitCode);
            Assert.Contains("data.bin does not match", output);
            // A failed verification returns before any write, so the folder is never created.
            Assert.Empty(FilesIn(plc));
            Assert.Equal(0, Run("-t", "127.0.0.13", "-i", loadable, "--no-verification", "--accept-security-disclaimer").exitCode);
        }

        [Fact]
        public void DefaultDownloadReplacesTheProgramAndNonOverwritingKeepsIt()
        {
            var loadable = Loadable(("main.bin", "program"));
            var plc = Plc("127.0.0.14");
            Directory.CreateDirectory(plc);
            File.WriteAllText(Path.Combine(plc, "other.bin"), "another program");

            Assert.Equal(0, Run("-t", "127.0.0.14", "-i", loadable, "--accept-security-disclaimer").exitCode);
            // The default strategy deletes the whole folder first, removing other.bin.
            Assert.Equal(new[] { "SHA256SUMS", "main.bin" }, FilesIn(plc));

            File.WriteAllText(Path.Combine(plc, "other.bin"), "another program");
            try
            {
                // The flag is static, so finally resets it for later tests.
                Program.FeatureNonOverwritingWriteStrategy = true;
                Assert.Equal(0, Run("-t", "127.0.0.14", "-i", loadable, "--non-overwriting", "--accept-security-disclaimer").exitCode);
                Assert.Equal(new[] { "SHA256SUMS", "main.bin", "other.bin" }, FilesIn(plc));
            }
            finally
            {
                Program.FeatureNonOverwritingWriteStrategy = false;
            }
            // With the flag off, the option is expected to end in the catch-all code.
            Assert.Equal(int.MaxValue, Run("-t", "127.0.0.14", "-i", loadable, "--non-overwriting", "--accept-security-disclaimer").exitCode);
        }

        [Fact]
        public void APlcInUseReturnsTheLockErrorCode()
        {
            var loadable = Loadable(("main.bin", "program"));
            Plc("127.0.0.15");
            // This factory's unshared, range-locked file stays open until the block ends, so Run's
            // factory cannot connect.
            using (var otherClient = new SimaticLoaderFactory())
            {
                otherClient.CreatePlc1500(null, "127.0.0.15", string.Empty, null);

                var (exitCode, output) = Run("-t", "127.0.0.15", "-i", loadable, "--accept-security-disclaimer");

                // The lock failure needs its own code, distinct from success, failed verification
                // and the catch-all.
                Assert.DoesNotContain(exitCode, new[] { 0, 1, int.MaxValue });
                Assert.Contains("fail: sld", output);
            }
        }
    }
}

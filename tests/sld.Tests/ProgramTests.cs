/*
 * Checks startup and argument handling: the built sld.dll in its own process, then in-process runs
 * for an unexpected error, the security disclaimer, an unknown option, the version and the help
 * text.
 */
namespace AX.Simatic.PLCLoader.CLI.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using Xunit;

    using static TestSupport;

    public class ProgramTests
    {
        [Fact]
        public void TheUnsignedBuildEndsAtTheSignatureCheck()
        {
            // Runs the built sld.dll as a child process, so the exit code and output asserted are
            // the process's own.
            var start = new ProcessStartInfo("dotnet", "sld.dll --help")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();

                // Outside Windows only the low byte of the exit code reaches the parent, so -1000
                // is seen as -1000 & 0xFF, which is 24.
                Assert.Equal(OperatingSystem.IsWindows() ? -1000 : -1000 & 0xFF, process.ExitCode);
                Assert.Equal(string.Empty, output);
            }
        }

        [Fact]
        public void AnUnexpectedErrorIsLogged()
        {
            var certificate = Path.GetTempFileName();
            // Text that no certificate loader accepts; the run is expected to end with the
            // catch-all int.MaxValue rather than 1.
            File.WriteAllText(certificate, "no certificate");

            var (exitCode, output) = Run("-t", "127.0.0.21", "-i", Loadable(("main.bin", "program")), "-C", certificate, "--accept-security-disclaimer");

            Assert.Equal(int.MaxValue, exitCode);
            Assert.Contains("fail: sld", output);
        }

        [Fact]
        public void TheDisclaimerMustBeAcceptedAndOptionsKnown()
        {
            var loadable = Loadable(("main.bin", "program"));
            var plc = Plc("127.0.0.22");

            Assert.Equal(1, Run("-t", "127.0.0.22", "-i", loadable).exitCode);
            Assert.Empty(FilesIn(plc));
            try
            {
                // The variable is expected to accept the disclaimer as the option does; finally
                // clears it because all tests share this process.
                Environment.SetEnvironmentVariable("AX_SLD_ACCEPT_SECURITY_DISCLAIMER", "yes");
                Assert.Equal(0, Run("-t", "127.0.0.22", "-i", loadable).exitCode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("AX_SLD_ACCEPT_SECURITY_DISCLAIMER", null);
            }
            Assert.Equal(int.MaxValue, Run("-t", "127.0.0.22", "-i", loadable, "--accept-security-disclaimer", "--unknown").exitCode);
        }

        [Fact]
        public void PrintsVersionAndHelp()
        {
            Assert.Contains("0.11.1+723c28961e", Run("--version").output);
            try
            {
                Environment.SetEnvironmentVariable("AX_SDK_DIR", "sdk");
                // Line breaks become spaces and double spaces are dropped, so a path that the help
                // text wraps onto indented lines can still be found.
                Assert.Contains(Path.Combine("sdk", "docs", "securityDisclaimer.txt"), Run("-h").output.Replace(Environment.NewLine, " ").Replace("  ", string.Empty));
            }
            finally
            {
                Environment.SetEnvironmentVariable("AX_SDK_DIR", null);
            }
        }
    }
}

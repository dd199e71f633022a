/*
 * A test builds a loadable with its SHA256SUMS, empties the folder its PLC address maps to, runs
 * the CLI with the console captured, then reads back the file names. Parallel runs are off because
 * tests share the console, environment variables, a static flag and these folders.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AX.Simatic.PLCLoader.CLI.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    using AX.Simatic.Loader.Download;

    /// <summary>
    /// Runs the CLI as Main joins it, behind the startup checks, and makes loadables and PLCs.
    /// </summary>
    internal static class TestSupport
    {
        public static (int exitCode, string output) Run(params string[] args)
        {
            var output = new StringWriter();
            var (oldOut, oldError) = (Console.Out, Console.Error);
            // Error goes into the same writer so log lines on either stream can be asserted;
            // finally restores both even when Run throws.
            Console.SetOut(output);
            Console.SetError(output);
            try
            {
                // A new factory per run, disposed afterwards, releases its PLC locks so a later
                // run can reach the same address.
                using (var loaderFactory = new SimaticLoaderFactory())
                {
                    return (Program.Run(args, loaderFactory), output.ToString());
                }
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
        }

        /// <summary>
        /// The stand-in PLC's folder at <paramref name="ipAddress"/>, emptied.
        /// </summary>
        public static string Plc(string ipAddress)
        {
            // The same path SimaticLoaderFactory builds for the address.
            var folder = Path.Combine(Path.GetTempPath(), "plc1500", ipAddress);
            if (Directory.Exists(folder))
            {
                // Not recreated, so FilesIn stays empty until a download writes.
                Directory.Delete(folder, true);
            }
            return folder;
        }

        public static string[] FilesIn(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray() : new string[0];
        }

        /// <summary>
        /// A loadable directory holding <paramref name="files"/> and their SHA256SUMS.
        /// </summary>
        public static string Loadable(params (string name, string content)[] files)
        {
            var folder = Directory.CreateTempSubdirectory("loadable").FullName;
            var sums = new StringBuilder();
            foreach (var (name, content) in files)
            {
                File.WriteAllText(Path.Combine(folder, name), content);
                // Lowercase hex, two spaces and the name, as Verify's regex expects;
                // File.WriteAllText writes UTF-8 without a byte order mark, so these hashed bytes
                // equal the file's.
                sums.Append($"{Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(content)))}  {name}\n");
            }
            File.WriteAllText(Path.Combine(folder, "SHA256SUMS"), sums.ToString());
            return folder;
        }
    }
}

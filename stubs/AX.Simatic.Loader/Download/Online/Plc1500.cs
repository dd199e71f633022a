// Stand-in for the maker's loader library and the PLC it talks to, which no registry serves: see
// the README. The PLC is a folder on this machine; nothing goes over the network.
namespace AX.Simatic.Loader.Download.Online
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// A connected PLC 1500.
    /// </summary>
    public sealed class Plc1500
    {
        private const string ChecksumFile = "SHA256SUMS";

        private readonly ILogger logger;
        private readonly string ipAddress;
        private readonly string plcDirectory;

        internal Plc1500(ILogger logger, string ipAddress, string plcDirectory)
        {
            this.logger = logger;
            this.ipAddress = ipAddress;
            this.plcDirectory = plcDirectory;
        }

        /// <summary>
        /// Downloads the loadable; false when there is nothing to download or its verification
        /// fails, and then nothing is written.
        /// </summary>
        public Task<bool> DownloadAsync(DownloadOptions options)
        {
            return Task.Run(() => Download(options));
        }

        private bool Download(DownloadOptions options)
        {
            var files = ReadLoadable(options.Path);
            if (files.Count == 0)
            {
                logger?.LogError($"Nothing to download in {options.Path}.");
                return false;
            }
            if (options.VerifyLoadable && !Verify(files))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(options.ServerInterfaceXml))
            {
                files[Path.GetFileName(options.ServerInterfaceXml)] = File.ReadAllBytes(options.ServerInterfaceXml);
            }

            options.WriteStrategy.Write(plcDirectory, files);

            if (options.LegacyDownloadServerInterface)
            {
                logger?.LogInformation($"Downloaded the default OPC UA server interface to {ipAddress}.");
            }
            if (options.RestartPlc)
            {
                logger?.LogInformation($"Restarted the PLC at {ipAddress}.");
            }
            logger?.LogInformation($"Downloaded {files.Count} files to {ipAddress}.");
            return true;
        }

        /// <summary>
        /// A directory gives every file below it; a file is a .simaticapp, a zip archive of such a
        /// directory.
        /// </summary>
        private static Dictionary<string, byte[]> ReadLoadable(string path)
        {
            if (Directory.Exists(path))
            {
                return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
                    .ToDictionary(file => Path.GetRelativePath(path, file).Replace('\\', '/'), File.ReadAllBytes);
            }
            using (var archive = ZipFile.OpenRead(path))
            {
                var files = new Dictionary<string, byte[]>();
                foreach (var entry in archive.Entries.Where(entry => !entry.FullName.EndsWith("/")))
                {
                    using (var content = new MemoryStream())
                    {
                        using (var stream = entry.Open())
                        {
                            stream.CopyTo(content);
                        }
                        files[entry.FullName] = content.ToArray();
                    }
                }
                return files;
            }
        }

        /// <summary>
        /// Every file but the list itself must stand in SHA256SUMS, sha256sum's own format, with
        /// its digest.
        /// </summary>
        private bool Verify(IReadOnlyDictionary<string, byte[]> files)
        {
            if (!files.TryGetValue(ChecksumFile, out var checksums))
            {
                logger?.LogError($"The loadable holds no {ChecksumFile}.");
                return false;
            }
            var digests = new Dictionary<string, string>();
            foreach (Match line in Regex.Matches(Encoding.UTF8.GetString(checksums), @"^([0-9a-fA-F]{64}) [ *](.+?)\r?$", RegexOptions.Multiline))
            {
                digests[line.Groups[2].Value] = line.Groups[1].Value;
            }
            foreach (var file in files.Where(file => file.Key != ChecksumFile))
            {
                if (!digests.TryGetValue(file.Key, out var digest))
                {
                    logger?.LogError($"{file.Key} is not listed in {ChecksumFile}.");
                    return false;
                }
                if (!string.Equals(digest, Convert.ToHexString(SHA256.HashData(file.Value)), StringComparison.OrdinalIgnoreCase))
                {
                    logger?.LogError($"{file.Key} does not match its digest in {ChecksumFile}.");
                    return false;
                }
            }
            return true;
        }
    }
}

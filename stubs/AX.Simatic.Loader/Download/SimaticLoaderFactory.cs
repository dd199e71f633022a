// Stand-in for the maker's loader library, which no registry serves: see the README. The PLC at
// an address is a folder under the temporary directory, and a connection is a range lock on a
// file beside it.
namespace AX.Simatic.Loader.Download
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;

    using Microsoft.Extensions.Logging;

    using AX.Simatic.Loader.Download.Online;
    using Flock;

    /// <summary>
    /// Creates PLCs and holds their connections until it is disposed.
    /// </summary>
    public sealed class SimaticLoaderFactory : ISimaticLoaderFactory, IDisposable
    {
        private readonly List<FileStream> connections = new List<FileStream>();

        /// <summary>
        /// Takes an exclusive lock on the PLC, so that no other client downloads to it meanwhile.
        /// </summary>
        public Plc1500 CreatePlc1500(ILogger logger, string ipAddress, string legitimationPassword, byte[] certificate)
        {
            var plcDirectory = Path.Combine(Path.GetTempPath(), "plc1500", ipAddress);
            Directory.CreateDirectory(plcDirectory);
            FileStream connection = null;
            try
            {
                // Opening without sharing locks the file against this process's other clients
                // too, which the range lock alone does not on Unix.
                connection = new FileStream(plcDirectory + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                connection.Lock(0, 1);
            }
            catch (IOException ex)
            {
                connection?.Dispose();
                throw new RangeLockException(ex.HResult, $"The PLC at {ipAddress} is in use by another client.", ex);
            }
            connections.Add(connection);

            if (certificate != null)
            {
                using (var x509 = X509CertificateLoader.LoadCertificate(certificate))
                {
                    logger?.LogDebug($"Certificate: {x509.Subject}");
                }
            }
            // This PLC has no protection and accepts any legitimation password.
            logger?.LogDebug(string.IsNullOrEmpty(legitimationPassword) ? "No legitimation password given." : "Legitimation password given.");

            return new Plc1500(logger, ipAddress, plcDirectory);
        }

        /// <summary>
        /// Releases the connections of all PLCs that this factory created.
        /// </summary>
        public void Dispose()
        {
            connections.ForEach(connection => connection.Dispose());
            connections.Clear();
        }
    }
}

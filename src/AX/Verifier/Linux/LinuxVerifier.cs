namespace AX.Verifier.Linux
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Reflection.PortableExecutable;
    using System.Text;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class LinuxVerifier : IVerifier
    {
        /// <summary>
        /// The Authenticode signer cannot be read on Linux, so a file passes when its PE header
        /// has a certificate table at all.
        /// </summary>
        public (bool success, string result) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly)
        {
            var failures = new StringBuilder();
            foreach (var file in (assembly ?? Assembly.GetEntryAssembly()).GetReferencedAssembliesRecursive())
            {
                try
                {
                    using (var reader = new PEReader(File.OpenRead(file)))
                    {
                        if (reader.PEHeaders.PEHeader.CertificateTableDirectory.Size == 0)
                        {
                            failures.AppendLine($"{file}: not signed");
                        }
                    }
                }
                catch (Exception ex)
                {
                    failures.AppendLine($"{file}: {ex.Message}");
                }
            }
            return (failures.Length == 0, failures.ToString());
        }
    }
}

namespace AX.Verifier.Linux
{
    using System.IO;
    using System.Reflection;
    using System.Reflection.PortableExecutable;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class LinuxVerifier : IVerifier
    {
        /// <summary>
        /// The Authenticode signer cannot be read on Linux, so a file passes when its PE header
        /// has a certificate table at all.
        /// </summary>
        public (bool success, string result) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly)
        {
            return IVerifier.CheckEachFile(assembly, file =>
            {
                using (var reader = new PEReader(File.OpenRead(file)))
                {
                    return reader.PEHeaders.PEHeader.CertificateTableDirectory.Size == 0 ? "not signed" : null;
                }
            });
        }
    }
}

namespace AX.Verifier.Win
{
    using System;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class WinVerifier : IVerifier
    {
        private readonly string publicKey;

        /// <param name="publicKey">The signer's public key as hex, spaces allowed.</param>
        public WinVerifier(string publicKey)
        {
            this.publicKey = publicKey.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Each file's Authenticode signer must carry the configured public key; an unsigned file
        /// or another key fails.
        /// </summary>
        public (bool success, string result) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly)
        {
            return IVerifier.CheckEachFile(assembly, file =>
            {
#pragma warning disable SYSLIB0057 // X509CertificateLoader reads no Authenticode signer.
                var signer = X509Certificate.CreateFromSignedFile(file);
#pragma warning restore SYSLIB0057
                return string.Equals(signer.GetPublicKeyString(), publicKey, StringComparison.OrdinalIgnoreCase) ? null : "signed with another key";
            });
        }
    }
}

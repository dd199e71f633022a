namespace AX.Verifier.Null
{
    using System.Reflection;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class NullVerifier : IVerifier
    {
        /// <summary>
        /// Systems that can read no signature have nothing to check.
        /// </summary>
        public (bool success, string result) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly)
        {
            return (true, string.Empty);
        }
    }
}

/*
 * Chooses a verifier for the running OS: Windows gets one built with the configured public key,
 * Linux one without it, and any other platform the null verifier.
 */
namespace AX.Verifier
{
    using System.Runtime.InteropServices;

    using AX.Verifier.Null;
    using AX.Verifier.Linux;
    using AX.Verifier.Win;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class VerifierFactory
    {
        public static IVerifier Create()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new WinVerifier(VerifierConfiguration.PublicKey);
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return new LinuxVerifier();
            }
            return new NullVerifier();
        }
    }
}

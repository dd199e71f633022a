/*
 * Runs the startup gates: a signature check of referenced assemblies and then a usage-period
 * check. Each is switched on by VerifierConfiguration and ends the process with its own negative
 * exit code when it fails.
 */
namespace AX.Verifier
{
    using System;
    using System.Globalization;
    using System.Reflection;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class AxVerifier
    {
        public static void RunChecksOnStartup()
        {
            CheckReferencedFilesAreSignedWithCorrectCertificate();
            CheckUsagePeriod();
        }

        /// <summary>
        /// A null assembly is passed on unchanged to the platform verifier.
        /// </summary>
        public static void CheckReferencedFilesAreSignedWithCorrectCertificate(Assembly assembly = null)
        {
            if (!VerifierConfiguration.CheckPublicKey)
            {
                return;
            }
            var verifier = VerifierFactory.Create();

            (var success, string result) = verifier.CheckReferencedAssembliesAreSignedWithCorrectCertificate(assembly);
            if (!success)
            {
                // RuntimeDebugInfo is not set in the static constructor, so it keeps its default
                // of false and the details stay hidden.
                if (VerifierConfiguration.RuntimeDebugInfo)
                {
                    Console.Error.WriteLine("public key check failed");
                    Console.Error.WriteLine(result);
                }
                // Exit ends the process at once, before Main creates the loader factory.
                Environment.Exit(-1000);
            }
        }

        public static void CheckUsagePeriod()
        {
            const int DaysPerWeek = 7;
            const int UsagePeriodInWeeks = 26;
            if (!VerifierConfiguration.CheckUsagePeriod)
            {
                return;
            }

            // The deadline is 7 × 26 = 182 days after the configured timestamp, which is parsed
            // with the invariant culture, month first.
            bool usagePeriodExpired = DateTime.UtcNow > DateTime.Parse(VerifierConfiguration.UsagePeriodValidTill, CultureInfo.InvariantCulture).AddDays(DaysPerWeek * UsagePeriodInWeeks);

            if (usagePeriodExpired)
            {
                Console.Error.WriteLine("The usage period for this package has expired. Please install a newer version.");
                Environment.Exit(-1001);
            }
        }

        public static bool CheckIsPublicBuild()
        {
            return VerifierConfiguration.IsPublicBuild;
        }
    }
}

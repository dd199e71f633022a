/*
 * Reads a build timestamp from the current user's registry and reports whether it is less than 84
 * days old. It returns a flag and a message instead of throwing, and a missing key, a missing
 * value or any exception all count as failure.
 */
namespace AX.Verifier.Win
{
    using System;
    using System.Globalization;
    using Microsoft.Win32;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class UsagePeriodCheck
    {
        private const int DaysPerWeek = 7;
        /// <summary>
        /// Gives 7 × 12 = 84 days, a shorter window than the 26 weeks in AxVerifier.
        /// </summary>
        private const int UsagePeriodInWeeks = 12;

        public const string Keyname = "Software\\Siemens\\AX SDK";
        public const string ValueName = "SdkBuildTime";

        public static (bool success, string message) Check()
        {
            try
            {
                var key = Registry.CurrentUser.OpenSubKey(Keyname);
                if (key == null)
                {
                    return (false, "AX SDK usage period could not be checked");
                }

                var value = key.GetValue(ValueName);

                if (value == null)
                {
                    return (false, "AX SDK usage period could not be checked");
                }

                // A value that does not parse throws, and the catch below turns that into a
                // failure result.
                DateTime sdkBuildTime = DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);

                DateTime expirationTime =
                    sdkBuildTime.AddDays(DaysPerWeek * UsagePeriodInWeeks);

                // CompareTo returns a positive value only when expiry lies strictly after the
                // current UTC time.
                bool usagePeriodNotExpired =
                    expirationTime.CompareTo(DateTime.UtcNow) > 0;

                var message = usagePeriodNotExpired ? $"AX SDK usage within usage period" : $"AX SDK usage outside usage period";
                return (usagePeriodNotExpired, message);
            }
            catch (Exception ex)
            {
                // The message carries the full exception text, stack trace included.
                return (false, $"Unexpected exception occured: {ex}");
            }
        }
    }
}

/*
 * Holds the settings for one PLC download as read-only values: the target address and loadable
 * path are required, and the other settings are optional and can only be set through the
 * constructor.
 */
using System;

namespace AX.Simatic.PLCLoader.CLI
{
    public sealed class DownloadSettings
    {
        public string TargetIpAddress { get; }
        public string LegitimationPassword { get; }
        public string CertificatePath { get; }
        public string LoadableDirectoryOrAppFile { get; }
        public bool RestartPlc { get; }
        public bool NoVerification { get; }
        public bool DefaultServerInterface { get; }
        public string ServerInterfacePath { get; }

        public DownloadSettings(string targetIpAddress, string loadableDirectory, bool restartPlc = false, bool noVerification = false, string legitimationPassword = "", string certificatePath = "", bool defaultServerInterface = false, string serverInterfacePath = "")
        {
            // A null target address or loadable path throws ArgumentNullException, but empty or
            // malformed strings are accepted without checks.
            TargetIpAddress = targetIpAddress ?? throw new ArgumentNullException(nameof(targetIpAddress));
            LoadableDirectoryOrAppFile = loadableDirectory ?? throw new ArgumentNullException(nameof(loadableDirectory));
            RestartPlc = restartPlc;
            NoVerification = noVerification;
            // Optional strings are stored exactly as passed, so an explicit null is kept instead
            // of being replaced by the empty default.
            LegitimationPassword = legitimationPassword;
            CertificatePath = certificatePath;
            DefaultServerInterface = defaultServerInterface;
            ServerInterfacePath = serverInterfacePath;
        }
    }
}

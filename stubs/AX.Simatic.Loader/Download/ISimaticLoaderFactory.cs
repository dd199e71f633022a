// Stand-in for the maker's loader library, which no registry serves: see the README.
namespace AX.Simatic.Loader.Download
{
    using Microsoft.Extensions.Logging;

    using AX.Simatic.Loader.Download.Online;

    /// <summary>
    /// Creates the loader types.
    /// </summary>
    public interface ISimaticLoaderFactory
    {
        /// <summary>
        /// Connects to the PLC 1500 at <paramref name="ipAddress"/>.
        /// </summary>
        Plc1500 CreatePlc1500(ILogger logger, string ipAddress, string legitimationPassword, byte[] certificate);
    }
}

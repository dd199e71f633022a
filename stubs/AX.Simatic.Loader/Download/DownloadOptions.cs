// Stand-in for the maker's loader library, which no registry serves: see the README.
namespace AX.Simatic.Loader.Download
{
    /// <summary>
    /// What a download takes: the loadable directory or .simaticapp file and how to load it.
    /// </summary>
    public sealed record DownloadOptions(string Path, bool RestartPlc, bool VerifyLoadable, bool LegacyDownloadServerInterface, string ServerInterfaceXml, IWriteStrategy WriteStrategy);
}

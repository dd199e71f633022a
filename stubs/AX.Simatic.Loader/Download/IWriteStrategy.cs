// Stand-in for the maker's loader library, which no registry serves: see the README.
namespace AX.Simatic.Loader.Download
{
    using System.Collections.Generic;

    /// <summary>
    /// How a download's files are written to the PLC.
    /// </summary>
    public interface IWriteStrategy
    {
        /// <summary>
        /// Writes <paramref name="files"/>, by relative path, to the PLC's folder.
        /// </summary>
        void Write(string plcDirectory, IReadOnlyDictionary<string, byte[]> files);
    }
}

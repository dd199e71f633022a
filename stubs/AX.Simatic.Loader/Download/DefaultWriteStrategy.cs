// Stand-in for the maker's loader library, which no registry serves: see the README.
namespace AX.Simatic.Loader.Download
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Replaces the PLC's program whole: the PLC's folder is emptied before the files are written.
    /// </summary>
    public sealed class DefaultWriteStrategy : IWriteStrategy
    {
        public void Write(string plcDirectory, IReadOnlyDictionary<string, byte[]> files)
        {
            if (Directory.Exists(plcDirectory))
            {
                Directory.Delete(plcDirectory, true);
            }
            new NonOverwritingWriteStrategy().Write(plcDirectory, files);
        }
    }
}

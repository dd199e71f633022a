// Stand-in for the maker's loader library, which no registry serves: see the README.
namespace AX.Simatic.Loader.Download
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Keeps what the PLC holds and only adds or replaces the loadable's files, so another
    /// program stays in parallel.
    /// </summary>
    public sealed class NonOverwritingWriteStrategy : IWriteStrategy
    {
        public void Write(string plcDirectory, IReadOnlyDictionary<string, byte[]> files)
        {
            foreach (var file in files)
            {
                var target = Path.Combine(plcDirectory, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, file.Value);
            }
        }
    }
}

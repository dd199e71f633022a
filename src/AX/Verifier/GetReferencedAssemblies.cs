/*
 * Lists the .dll files in the assembly's folder and all its subfolders, skipping any file whose
 * name begins with api, Microsoft or System.
 */
namespace AX.Verifier
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class GetReferencedAssemblies
    {
        public static IEnumerable<string> GetReferencedAssembliesRecursive(this System.Reflection.Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // The query is lazy, so the directory is read only when the caller enumerates the
            // result.
            return System.IO.Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(assembly.Location), "*.dll",
                                                                 SearchOption.AllDirectories)
                .Where(fullpath =>
                {
                    var file = Path.GetFileName(fullpath);
                    return !file.StartsWith("api") &&
                           !file.StartsWith("Microsoft") &&
                           !file.StartsWith("System");
                }); 
        }
    }
}

namespace AX.Verifier
{
    using System;
    using System.Reflection;
    using System.Text;

    internal interface IVerifier
    {
        /// <summary>
        /// Checks the files that <paramref name="assembly"/> (the entry assembly when null) brings
        /// along; the result lists each failing file with its reason, one a line.
        /// </summary>
        (bool success, string result) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly);

        /// <summary>
        /// Runs <paramref name="failureOf"/>, which gives a file's failure or null, on each file;
        /// an exception is that file's failure too.
        /// </summary>
        internal static (bool success, string result) CheckEachFile(Assembly assembly, Func<string, string> failureOf)
        {
            var failures = new StringBuilder();
            foreach (var file in (assembly ?? Assembly.GetEntryAssembly()).GetReferencedAssembliesRecursive())
            {
                string failure;
                try
                {
                    failure = failureOf(file);
                }
                catch (Exception ex)
                {
                    failure = ex.Message;
                }
                if (failure != null)
                {
                    failures.AppendLine($"{file}: {failure}");
                }
            }
            return (failures.Length == 0, failures.ToString());
        }
    }
}

namespace AX.Verifier
{
    using System.Reflection;

    internal interface IVerifier
    {
        /// <summary>
        /// Checks the files that <paramref name="assembly"/> (the entry assembly when null) brings
        /// along; the result lists each failing file with its reason, one a line.
        /// </summary>
        (bool success, string result) CheckReferencedAssembliesAreSignedWithCorrectCertificate(Assembly assembly);
    }
}

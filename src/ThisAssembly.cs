#pragma warning disable 1591

using System;
using System.Reflection;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Nerdbank.GitVersioning.Tasks", "3.4.255.64262")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
internal static partial class ThisAssembly
{
}
internal static partial class ThisAssembly
{
    /// <summary>Gets the commit ID for the source from which this assembly was built.</summary>
    internal const string GitCommitId = "723c28961e68c2ed44df9abf1b092733e7990bc1";
}
internal static partial class ThisAssembly {
    /// <summary>The value of the MSBuild evaluated `Configuration` property.</summary>
    internal const string AssemblyConfiguration = "Release";
}
internal static partial class ThisAssembly {
    /// <summary>Defines the temporal commit hash from which the assembly is built.</summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(637830159930000000, System.DateTimeKind.Utc);
}
internal static partial class ThisAssembly {
    /// <summary>Gets the full version as a string.</summary>
    internal const string AssemblyFileVersion = "0.11.1.15474";
}
internal static partial class ThisAssembly {
    /// <summary>Gets a value indicating whether this assembly was built in a public build server environment.</summary>
    internal const bool IsPublicRelease = true;
}
internal static partial class ThisAssembly {
    /// <summary>Defines the version of the assembly version without pre-release and build metadata.</summary>
    internal const string AssemblyVersion = "0.11.0.0";
}
internal static partial class ThisAssembly
{
    /// <summary>Defines the name of the root namespace for the project where you invoke ThisAssembly from.</summary>
    internal const string RootNamespace = "AX.Simatic.PLCLoader.CLI";
}
internal static partial class ThisAssembly
{
    /// <summary>Gets a value indicating whether this build was produced by a pre-release version of Nerdbank.GitVersioning.</summary>
    internal const bool IsPrerelease = false;
}
internal static partial class ThisAssembly
{
    /// <summary>The version with full metadata.</summary>
    internal const string AssemblyInformationalVersion = "0.11.1+723c28961e";
}
internal static partial class ThisAssembly
{
    /// <summary>Defines the simple name of the assembly.</summary>
    internal const string AssemblyName = "sld";
}
internal static partial class ThisAssembly
{
    /// <summary>Defines the title of the assembly.</summary>
    internal const string AssemblyTitle = "sld";
}
#pragma warning restore 1591

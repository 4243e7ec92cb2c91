namespace Brarovo.Front.Api.IxleMex {
    /// <summary>
    /// Values are written by the Nerdbank.GitVersioning build task named here; hand edits are lost
    /// when it regenerates the file.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal static class ThisAssembly {
        /// <summary>The linked source commit that was built, if available. Otherwise <c>null</c>.</summary>
        internal const global::System.String GitCommitId = "e51e6c8d091d70525987150c84b0dbe4cc968989";

        /// <summary>The date of the linked source commit that was built, if available. Otherwise <c>default(DateTime)</c>.</summary>
        internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(638989885330000000, global::System.DateTimeKind.Utc);
        /// <summary>The configuration of the build.</summary>
        internal const global::System.String AssemblyConfiguration = "Release";
        /// <summary>The assembly version of the build.</summary>
        internal const global::System.String AssemblyVersion = "3.2.0.0";
        /// <summary>The file version of the build.</summary>
        internal const global::System.String AssemblyFileVersion = "3.2.0.1";
        /// <summary>The informational version of the build.</summary>
        internal const global::System.String AssemblyInformationalVersion = "3.2.0.1+e51e6c8d09";
        /// <summary>The name of the assembly.</summary>
        internal const global::System.String AssemblyName = "Brarovo.Front.Api.IxleMex";
        /// <summary>The title of the assembly.</summary>
        internal const global::System.String AssemblyTitle = "Brarovo.Front.Api.IxleMex";
        /// <summary>Whether the build represents a prerelease build (e.g. alpha, beta, RC, etc.)</summary>
        internal const bool IsPrerelease = false;
        /// <summary>Whether the build represents a public release build.</summary>
        internal const bool IsPublicRelease = true;
        /// <summary>The root namespace of the project.</summary>
        internal const global::System.String RootNamespace = "Brarovo.Front.Api.IxleMex";
    }
}

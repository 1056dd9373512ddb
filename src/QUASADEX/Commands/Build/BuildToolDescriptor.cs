using QUASADEX;
using QUASADEX.Commands.Deployment;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// The header for the build based tools descriptor
    /// </summary>
    public abstract class BuildToolDescriptorHeader
    {
        /// <summary>
        /// The specifier of the build tool
        /// </summary>
        public BuildToolSpecifier Specifier;

        /// <summary>
        /// The state of the build tool
        /// </summary>
        public ObjectState State;

        /// <summary>
        /// The tool's identifier
        /// </summary>
        public string ToolIdentifier;

        /// <summary>
        /// The display name of the build tool
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// The version of the build 
        /// </summary>
        public object Version;
    }

    /// <summary>
    /// Data model for the build based tool descriptor
    /// </summary>
    /// <remarks>
    /// This descriptor is the primary way to define a build tool
    /// </remarks>
    public abstract class BuildToolDescriptor : BuildToolDescriptorHeader
    {
        /// <summary>
        /// The package reference for the build tool
        /// </summary>
        public PackageReference Package;

        /// <summary>
        /// The executable path for the tool
        /// </summary>
        public string ExecutablePath;

        /// <summary>
        /// The runtime type reference which describes the tool
        /// </summary>
        public RuntimeTypeReference ToolType;
    }
}

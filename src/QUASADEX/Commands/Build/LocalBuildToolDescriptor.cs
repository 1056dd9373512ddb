using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Data model for a build tool which is local to a single installation
    /// </summary>
    /// <remarks>
    /// These build tools may or may not have a version which changes between installations, since the version is
    /// calculated as part of the installation analysis.  They are prone to variance, even if the build tool identifier
    /// is the same.
    /// </remarks>
    public abstract class LocalBuildToolDescriptor : BuildToolDescriptor
    {
    }

    /// <summary>
    /// Data model for a TypeScript builder
    /// </summary>
    public class TypeScriptBuildToolDescriptor : BuildToolDescriptor
    {
    }

    /// <summary>
    /// Data model for a C/C++ compiler build tool
    /// </summary>
    public class CppCompilerBuildToolDescriptor : LocalBuildToolDescriptor
    {
    }

    /// <summary>
    /// Data model for a developer command prompt
    /// </summary>
    public class ShellBuildToolDescriptor : LocalBuildToolDescriptor
    {
    }

    /// <summary>
    /// Data model for a custom build tool
    /// </summary>
    public class CustomBuildToolDescriptor : BuildToolDescriptor
    {
    }

    /// <summary>
    /// Data model for a platform build tool
    /// </summary>
    public abstract class PlatfromBuildToolDescriptor : LocalBuildToolDescriptor
    {
    }

    /// <summary>
    /// Data model for a framework build tool
    /// </summary>
    public class FrameworkBuildToolDescriptor : PlatfromBuildToolDescriptor
    {
    }

}

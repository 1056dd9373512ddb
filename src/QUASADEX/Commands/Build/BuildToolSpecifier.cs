using Common;
using QUASADEX.Interfaces;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Abstract base specifier to identify a build tool.
    /// </summary>
    public abstract class BuildToolSpecifier : Specifier
    {
    }

    /// <summary>
    /// Specifies the TypeScript build tool
    /// </summary>
    [SyntaxSpecification]
    public class TypeScriptBuildToolSpecifier : BuildToolSpecifier
    {
    }

    ///<summary> The specifier for the JavaScriptCompress build tool </summary>
    [SyntaxSpecification]
    public class JavaScriptCompressBuildToolSpecifier: BuildToolSpecifier { }

    /// <summary>
    /// Specifies the QUASADEX Suction build tool.
    /// </summary>
    [SyntaxSpecification]
    [PackageAssociation("quasadex.tools.suction")]
    public class SuctionToolSpecifier : BuildToolSpecifier
    {
    }

    /// <summary>
    /// THIS IS A PLACEHOLDER FOR FUTURE ANTICIPATED FUNCTIONALITY. DO NOT USE - NOT CURRENTLY SUPPORTED.
    /// </summary>
    public class Wpf2Html5ToolSpecifier : BuildToolSpecifier
    {
    }

    /// <summary>
    /// Specifies the look-kit based framework build tool
    /// </summary>
    [SyntaxSpecification]
    public class FrameworkToolSpecifier : BuildToolSpecifier
    {
    }

    /// <summary>
    /// Specifies a C/C++ compiler
    /// </summary>
    [SyntaxSpecification]
    public class AnsiCCompilerToolSpecifier : BuildToolSpecifier
    {
    }

    /// <summary>
    /// THIS IS A PLACEHOLDER FOR FUTURE ANTICIPATED FUNCTIONALITY. DO NOT USE - NOT CURRENTLY SUPPORTED.
    /// </summary>
    public class MicrosoftCompilerToolSpecifier: AnsiCCompilerToolSpecifier
    {
    }

    /// <summary>
    /// Represents the GNU compile tools specifier
    /// </summary>
    [SyntaxSpecification]
    public class GccCompilerToolSpecifier: AnsiCCompilerToolSpecifier
    {
    }

    /// <summary>
    ///  THIS IS A PLACEHOLDER FOR FUTURE ANTICIPATED FUNCTIONALITY. DO NOT USE - NOT CURRENTLY SUPPORTED.
    ///  The specifier for Quasadex extension build
    /// </summary>
    [SyntaxSpecification]
    public class QuasadexExtensionBuildToolSpecifier: BuildToolSpecifier { }

    /// <summary>
    /// Specifier for a windowns based build tool
    /// </summary>
    [SyntaxSpecification]
    public class WindowsCommandShellToolSpecifier: BuildToolSpecifier { }
}

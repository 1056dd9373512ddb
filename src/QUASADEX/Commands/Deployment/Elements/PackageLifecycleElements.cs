/*
 * Declares event elements whose brace-enclosed command sequence becomes Command.
 */
namespace QUASADEX.Commands.Deployment.Elements
{
	using QUASADEX.Attributes;
	using Common;

	/// <summary>
	/// The braced block is optional here and in the after-update and remove elements, so Command
	/// may be null for them.
	/// </summary>
	[SyntaxSpecification(@"
        [
            '{' 
                CommandSequence . Command = $ . 
            '}'
        ]
    ")]
	public class PackageOnBeforeUpdateElement : PackageEventElement, IPackageInstallationElement
	{
	}

	[SyntaxSpecification(@"
        [
            '{' 
                CommandSequence . Command = $ . 
            '}'
        ]
    ")]
	public class PackageOnAfterUpdateElement : PackageEventElement, IPackageInstallationElement
	{
	}

	/// <summary>
	/// Braces are required, so a parsed build element carries a command sequence.
	/// </summary>
	[SyntaxSpecification(@"
        '{' 
            CommandSequence . Command = $ . 
        '}'
    ")]
	public class PackageOnBuildElement : PackageEventElement
	{
	}

	[SyntaxSpecification(@"
        [
            '{'
                CommandSequence . Command = $ .
            '}'
        ]
    ")]
	public class PackageOnRemoveElement : PackageEventElement, IPackageInstallationElement
	{
	}
}

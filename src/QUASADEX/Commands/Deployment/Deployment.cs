/*
 * Defines the package command family and the element types that package definitions are built
 * from. Each concrete class carries a grammar whose actions copy the matched value ($) into a
 * public field or call a private helper such as Add, AddAction or AddArgument. Clauses inside
 * braces may appear in any order and repeat, with a repeated clause overwriting its field, while
 * helpers append to lists that are created up front so they never need a null check.
 */
namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;
	using QUASADEX.Commands;
	using System.Collections.Generic;
	using Common;

	/// <summary>
	/// Common base of the package commands, declaring no members of its own.
	/// </summary>
	[HelpGroup("Deployment")]
	public abstract class PackageCommand
		: ICommandBase
	{
	}

	[HtmlConverter("PackageToHtmlConverter")]
	public abstract class PackageElement : IPackageElement
	{
	}

	/// <summary>
	/// Each braced element list calls Add once per element in source order, so '{ a, b }' leaves
	/// Elements as [a, b]; Source can come from a namespace path, a FROM command or a CLONE package
	/// reference, and whichever of these clauses appears last wins.
	/// </summary>
	[SyntaxSpecification(@"
        Element = IPackageElement . Add($) . ;

        {
            NamespacePathSpecifier . Source = $ .
        |
            FROM ICommandWithNamespaceResult . Source = $ .
        |
            '{' Element { ',' Element } '}'
        |
            ON
            CatalogSpecifier . Destination = $ . 
        |
            AS
            IdentitySpecifier . Actor = $ . 
        |
            PERMISSION PermissionSpecifier . Permission = $ .
        |
            BRANCH LabelSyntax . Branch = $ .
        |
            CLONE 
            (
                PackageReference . Source = $ .
            |
                '(' PackageReference ')' . Source = $ .
            )
        }
    ")]
	public class PackageBuildCommand : PackageCommand
		, QUASADEX.Interfaces.ICommandWithPackageResult
		, ICommandWithResult
		, ICommandBase
		, QUASADEX.Interfaces.ICommandWithNamespaceResult
	{
		public List<object> Elements = new List<object>();
		public object Source;
		public object Destination;
		public object Actor;
		public object Permission;
		public bool DisableTemplate;
		public object Branch;
		/// <summary>
		/// Reached from the grammar's Element rule; it appends in parse order and keeps duplicates.
		/// </summary>
		void Add(IPackageElement include)
		{
			Elements.Add(include);
		}
	}

	[SyntaxSpecification(@"
        asset . Argument = Translate($) .
    ")]
	public class PackageGeneratorElement : PackageElement
	{
		public object Argument;
	}

	[SyntaxSpecification(@"
        PackageParameters . Parameters = $ .
    ")]
	public class PackageInstallCommand : PackageCommand
		, QUASADEX.Interfaces.ICommandWithPackageResult
		, ICommandWithResult
		, ICommandBase
		, QUASADEX.Interfaces.ICommandWithNamespaceResult
	{
		public PackageParameters Parameters;
		public PackageInstallCommand()
		{
		}
		/// <summary>
		/// Builds parameters for the given package with UpdateMode left null, the same state
		/// PackageMountCommand's one-argument constructor produces.
		/// </summary>
		public PackageInstallCommand(object package)
		{
			Parameters = new PackageParameters();
			Parameters.Package = package;
		}
	}

	/// <summary>
	/// COMPENDIUM sets Mode from MakeString($) and then reads a label into Argument, replacing any
	/// earlier general-string argument; ALL stores the string '*' as VersionFilter.
	/// </summary>
	[SyntaxSpecification(@"
        {
            general-string . Argument = MakeString($) . 
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            TOP number . RowCountLimit = $ .
        |
            COMPENDIUM      . Mode = MakeString($) .
            LabelSyntax     . Argument = $ .
        |
            BRANCH LabelSyntax . Branch = $ .
        |
            ALL . VersionFilter = MakeString('*') .
        }
    ")]
	public class PackageListCommand : PackageCommand
	{
		public object Catalog;
		public object Argument;
		/// <summary>
		/// Stays 0 when no TOP clause is given.
		/// </summary>
		public int RowCountLimit;
		public object Mode;
		public object Branch;
		public object VersionFilter;
	}

	[SyntaxSpecification(@"
        PackageParameters . Argument = $ .
    ")]
	public class PackageLoadCommand : PackageCommand
		, QUASADEX.Interfaces.ICommandWithPackageResult
		, ICommandWithResult
		, ICommandBase
		, QUASADEX.Interfaces.ICommandWithNamespaceResult
	{
		public object Argument;
	}

	[SyntaxSpecification]
	public class PackageManagerGetCommand : PackageCommand
	{
	}

	/// <summary>
	/// Each general-string appends through AddAction, so repeated strings accumulate in order,
	/// while a repeated BRANCH clause replaces Branch.
	/// </summary>
	[SyntaxSpecification(@"
        {
            general-string . AddAction(MakeString($)) .
        |
            BRANCH LabelSyntax . Branch = $ .
        }
    ")]
	public class PackageManagerStatusCommand : PackageCommand
		, ICommandWithResult
		, ICommandBase
	{
		public object Branch;
		public System.Collections.Generic.List<object> Actions = 
		new System.Collections.Generic.List<object>();
		void AddAction(object argument) => Actions.Add(argument);
	}

	[SyntaxSpecification(@"
        PackageParameters . Parameters = $ .
    ")]
	public class PackageMountCommand : PackageCommand
		, QUASADEX.Interfaces.ICommandWithNamespaceResult
		, ICommandWithResult
		, ICommandBase
	{
		public PackageParameters Parameters;
		public PackageMountCommand()
		{
		}
		public PackageMountCommand(object package)
		{
			Parameters = new PackageParameters(package);
		}
	}

	[SyntaxSpecification(@"
        [
            general-string . Name = $ .
        ]
    ")]
	public class PackageStatusCommand : PackageCommand
		, ICommandWithResult
		, ICommandBase
	{
		public string Name;
	}

	public class PackageTemplateCommand : PackageCommand
	{
	}

	[SyntaxSpecification]
	public class PackageTemplateEnumerateCommand : PackageTemplateCommand
	{
	}

	[SyntaxSpecification(@"
        LabelSyntax . Argument = $ .
    ")]
	public class PackageTemplateSearchCommand : PackageTemplateCommand
		, ICommandWithResult
		, ICommandBase
	{
		public object Argument;
	}

	[SyntaxSpecification("general-string . Content = $ .")]
	public class PackageTitleElement : PackageElement
	{
		public string Content;
	}

	/// <summary>
	/// At least one label is required, each appended through AddArgument; What is set only when
	/// COMPONENT or PACKAGE leads and stays null otherwise.
	/// </summary>
	[SyntaxSpecification(@"
        Argument = LabelSyntax . AddArgument($) . ;

        [
            COMPONENT . What = MakeString($) .
        |
            PACKAGE . What = MakeString($) .
        ]

        Argument { ',' Argument }
    ")]
	public class PackageTouchCommand : PackageCommand
		, ICommandWithResult
		, ICommandBase
	{
		public List<object> Arguments = new List<object>();
		public object What;
		void AddArgument(object argument) => Arguments.Add(argument);
	}
}

namespace QUASADEX.Commands.Deployment.Elements
{
	using QUASADEX.Attributes;
	using Common;

	[SyntaxSpecification(@"
        LabelSyntax . RelativeURI = $ .
    ")]
	public class PackageDestinationElement : PackageElement
	{
		public object RelativeURI;
	}

	/// <summary>
	/// Base of the lifecycle elements, tagging Command with ordinal 1 and Condition with 2; among
	/// the shown grammars only PackageOnInstallElement sets Condition, so it stays null for the
	/// others.
	/// </summary>
	public abstract class PackageEventElement : PackageElement
	{
		[SerializationSyntax(1)]
		public object Command;
		[SerializationSyntax(2)]
		public object Condition;
	}
}

namespace QUASADEX.Commands.Deployment.Conditions
{
	using Common;

	[SyntaxSpecification]
	public class InstallationFirstTimeCondition : PackageEventCondition
	{
	}

	/// <summary>
	/// Base of conditions usable both as IConditionSyntax and as an expression factor; it declares
	/// no members.
	/// </summary>
	public abstract class PackageEventCondition
		: QUASADEX.Interfaces.IConditionSyntax
		, QUASADEX.Language.Abstract.IExpressionFactor
	{
	}
}

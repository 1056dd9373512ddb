/*
 * Declares the setup command family. Each command class carries a grammar in its
 * SyntaxSpecification attribute, and that grammar's actions write parsed values into the class's
 * public fields, so the classes are plain data holders filled in by the parser. All commands
 * derive from the abstract SetupCommand, which puts them in the "Deployment" help group. The
 * install, status and update commands share a selection priority of 100. Fields typed object
 * receive whatever the matched alternative produced, such as a string, a long or a parsed
 * specifier, so consumers must type-test them.
 */
namespace QUASADEX.Commands.Setup
{
  using System;
  using System.Collections.Generic;
  using System.Linq;


	[Attributes.HelpGroup("Deployment")]
	public abstract class SetupCommand : ICommandBase { }

  [Common.SyntaxSpecification(@"
        {
            LabelSyntax . AddAction($) .
        |
            IN NamespacePathSpecifier . Directory = $ .
        }
    ")]
  public class SetupConfigureCommand : SetupCommand, ICommandWithResult
  {
    public object Directory;
    /// <summary>
    /// Private and referenced only by name from the grammar above: each matched LabelSyntax is
    /// appended to Actions in the order it appears. Actions is created at its declaration, so no
    /// null check is made here.
    /// </summary>
    private void AddAction(object action) => Actions.Add(action);

    public List<object> Actions = new List<object>();
  }

  [Common.CommandSelectionPriority(100)]
  [Common.SyntaxSpecification(@"
        (
            PackageReference . Package = $ .
        |
            identifier-with-suffix . Package = Translate($) .
        |
            number . Package = MakeLong($) .
        )

        {
            WITH CATALOG CatalogSpecifier . DefaultCatalog = $ .
        |
            TO NamespacePathSpecifier . Location = $ .
        |
            FORCE . Force = 1 .
        |
            UPDATE . AllowUpdate = 1 .
        |
            CREATE . CreateDirectory = 1 .
        |
            BARE . SkipConfiguration = MakeLong(1) .
        }
    ")]
  public class SetupInstallCommand : SetupCommand, ICommandWithResult
  {
    /// <summary>
    /// The WITH CATALOG clause sets this field.
    /// </summary>
    public object DefaultCatalog; // MULTI; CatalogSpecifier or Storage LocatorSyntax
    /// <summary>
    /// Holds a PackageReference, a translated identifier or a long, depending on which of the three
    /// alternatives matched.
    /// </summary>
    public object Package;
    public object Location;
    public string ServiceName;
    public bool Force;
    public bool AllowUpdate;
    public bool CreateDirectory;
    /// <summary>
    /// BARE stores MakeLong(1) here, so this holds a long or stays null when BARE is absent. By
    /// contrast, FORCE, UPDATE and CREATE set plain bool fields with 1.
    /// </summary>
    public object SkipConfiguration;
  }

	[Common.SyntaxSpecification(@"
        {
            INTERFACE general-string . UserInterface = MakeString($) .
        }
    ")]
  public class SetupStartCommand : SetupCommand
  {
    /// <summary>
    /// The string from an INTERFACE clause; null when the clause is absent.
    /// </summary>
    public object UserInterface;
  }
	
	[Common.CommandSelectionPriority(100)]
  [Common.SyntaxSpecification(@"
        {
            NamespacePathSpecifier . Argument = $ .
        |
            WIZARD . UseWizard = MakeLong(1) .
        }
    ")]
  public class SetupStatusCommand : SetupCommand
  {
    public object Argument;
    /// <summary>
    /// A long 1 when WIZARD was given, otherwise null, so test it against null rather than reading
    /// it as a bool.
    /// </summary>
    public object UseWizard;
  }

	[Common.SyntaxSpecification(@"
        {
            NamespacePathSpecifier . Location = $ .
        |
            COMMON . UseCommon = MakeLong(1) .
        }
    ")]
  public class SetupUninstallCommand : SetupCommand
  {
    public object Location;
    /// <summary>
    /// A long 1 when COMMON was given, otherwise null.
    /// </summary>
    public object UseCommon;
  }

	[Common.CommandSelectionPriority(100)]
  [Common.SyntaxSpecification(@"
        {
            NamespacePathSpecifier . Location = $ .
        |
            RECURSE . Recurse = 1 .
        |
            COMMON . UseCommon = MakeLong(1) .
        }
    ")]
  public class SetupUpdateCommand : SetupCommand, ICommandWithResult
  {
    public object Location;
    /// <summary>
    /// Set to true by RECURSE; false by default.
    /// </summary>
    public bool Recurse;
    public object UseCommon;
  }

  [Attributes.HtmlConverter("SetupToHtmlConverter")]
  public class SetupVersionResult
  {
    public string Version;
  }

  [Common.SyntaxSpecification]
  public class SetupVersionCommand : SetupCommand
  {
    public object Instance;
  }

  [Common.SyntaxSpecification(@"
        {
            ON 
            (
                identifier-with-suffix . Handle = Translate($) .
            |
                general-string . Handle = MakeString($) .
            )
        |
            general-string . AddVerb(MakeString($)) .
        |
            number . AddVerb(MakeLong($)) .
        |
            PARAMETERS NameValueDictionarySyntax . Parameters = $ .
        }
    ")]
  public class SetupWizardCommand : SetupCommand
  {
    public object Handle;
    /// <summary>
    /// Stays null until the first verb is parsed; after that it holds the verbs in input order.
    /// </summary>
    public object[] Verbs;
    public QUASADEX.Language.Syntax.NameValueDictionarySyntax Parameters;
    /// <summary>
    /// Each call builds a new array. The first verb becomes a one-element array, and each later
    /// verb is appended through Concat and ToArray, which copies every existing entry. For example,
    /// "a" followed by 5 yields { "a", 5L }.
    /// </summary>
    private void AddVerb( object verb )
    {
      object[] list = new [] { verb };
      Verbs = (Verbs == null) ? list : Verbs.Concat(list).ToArray();
    }
  }
}

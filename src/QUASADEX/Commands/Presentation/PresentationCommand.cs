/*
 * Declares presentation and URL command types as data holders whose SyntaxSpecification grammars
 * name the fields a parse sets. It also declares the ViewResult record and the marker hierarchies
 * that describe how a view is rendered and constrained. ViewCommand carries an optional data
 * context and application, and ViewResult pairs a RenderingMethod subclass with content details
 * and action descriptors. RenderingMethod and VisualConstraint subclasses carry no data, so the
 * subclass type is the whole value.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Workspace;
using QUASADEX.RuntimeTypes;
using QUASADEX.Language.Syntax;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Presentation
{
    /// <summary>
    /// Points at a decorator type within a package, plus one string parameter.
    /// </summary>
    public class DecoratorReference
    {
        public PackageReference Package;
        public PartialTypeReference DecoratorType;
        public string Parameter;
    }

    public abstract class PresentationCommand : ICommandBase {}

    /// <summary>
    /// The repeated group takes a package either from a nested command's package result after FROM
    /// or as a direct PackageReference; a later match replaces an earlier one.
    /// </summary>
    [SyntaxSpecification(@"
        {
            FROM ICommandWithPackageResult . InitialPackage = $ .
        |
            PackageReference . InitialPackage = $ .
        }
    ")]
    public class PresentationCreateCommand : PresentationCommand, ICommandWithResult
    {
        public object InitialPackage;
    }

    public class PresentationDecoratorQueryCommand
    {
        public object Argument;
    }

    /// <summary>
    /// Marker types: the subclass alone selects how a view is rendered.
    /// </summary>
    public abstract class RenderingMethod {}
    public class TextRenderingMethod : RenderingMethod {}
    public class FrameRenderingMethod: RenderingMethod {}
    public class ImageRenderingMethod : RenderingMethod {}
    public class VideoRenderingMethod : RenderingMethod {}
    public class DownloadRenderingMethod : RenderingMethod {}
    public class NamespaceRenderingMethod : RenderingMethod {}
    public class WorkspaceRenderingMethod : RenderingMethod {}
    public class UnavailableRenderingMethod : RenderingMethod {}

    public abstract class UrlCommand : ICommandBase {}

    /// <summary>
    /// The label is optional, so Argument may be null after parsing.
    /// </summary>
    [SyntaxSpecification(@"
        [
            LabelSyntax . Argument = $ .
        ]
    ")]
    [CommandSelectionPriority(10)]
    public class UrlContainerListCommand : UrlCommand, ICommandWithResult
    {
        public object Argument;

        public UrlContainerListCommand() {}
        /// <summary>
        /// Lets code build the command for a known URI without parsing; the string is stored in the
        /// object-typed Argument.
        /// </summary>
        public UrlContainerListCommand(string uri) { this.Argument = uri; }
    }

    public class UrlHandlerInfo
    {
        public string URIPrefix;

        public RuntimeTypeReference HandlerType;
    }
    /// <summary>
    /// GetRecords returns the Infos array itself, or null when Infos was never set.
    /// </summary>
    public class UrlHandlerInfoCollection : RecordSource<UrlHandlerInfo>
    {
        public UrlHandlerInfo[] Infos;

        public override IEnumerable<object> GetRecords()
        {
            return this.Infos;
        }
    }

    /// <summary>
    /// An omitted prefix leaves URIPrefix null.
    /// </summary>
    [SyntaxSpecification(@"
        [ 
            LabelSyntax . URIPrefix = $ . 
        ]
    ")]
    public class UrlHandlerListCommand : UrlCommand, ICommandWithResult
    {
        public object URIPrefix;
    }

    public class UrlHandlerRegisterCommand : UrlCommand
    {
        public string URI;

        public object Handler;
    }

    /// <summary>
    /// Both parts are optional. DataContext comes from a translated identifier, a nested result
    /// command after FROM, or a string. Application after WITH comes from a translated identifier,
    /// a PackageReference, or a command with a namespace result such as
    /// PlatformDirectoryGetCommand.
    /// </summary>
    [SyntaxSpecification(@"
        [ 
            identifier-with-suffix . DataContext = Translate($) .
        |
            FROM ICommandWithResult . DataContext = $ .
        |
            general-string . DataContext = MakeString($) .
        ]
        [ 
            WITH 
            (
                identifier-with-suffix . Application = Translate($) .
            |
                PackageReference . Application = $ .
            |
                ICommandWithNamespaceResult . Application = $ .
            )
        ] 
    ")]
    public class ViewCommand : PresentationCommand
    {
        public object Application;
        public object DataContext;
    }

    /// <summary>
    /// Actions starts as an empty list, so callers can add to it at once; Parameters has no
    /// initializer and stays null until assigned.
    /// </summary>
    [HtmlConverter("NamespaceResultToHtmlConverter")]
    public class ViewResult
    {
        public ViewKind Kind;
        public object Header;
        public RenderingMethod RenderMethod;
        public ContentType ContentType;
        public string DynamicURI;
        public string OriginalURI;
        public string Icon;
        public List<KeyValuePairSyntax> Parameters;

        public List<ActionCommandDescriptor> Actions = new List<ActionCommandDescriptor>();
    }

    /// <summary>
    /// Marker types that restrict how content is shown. LogicalPathVisualConstraint derives from
    /// ContentOnlyVisualConstraint, so a content-only check also matches it.
    /// </summary>
    public abstract class VisualConstraint {}
    public class RowVisualConstraint : VisualConstraint { }
    public class ChildVisualConstraint : VisualConstraint { }
    public class ForSelectVisualConstraint : VisualConstraint { }
    public class MinimalRepresentationVisualConstraint : VisualConstraint { }
    public class ContentOnlyVisualConstraint : VisualConstraint { }
    public class LogicalPathVisualConstraint : ContentOnlyVisualConstraint
    {
    }
    public class FilesOnlyVisualConstraint : VisualConstraint { }
    public class BrowserVisualConstraint : VisualConstraint { }
    /// <summary>
    /// Groups several constraints under one VisualConstraint value.
    /// </summary>
    public class VisualConstraintCollection : VisualConstraint {
        public VisualConstraint[] Constraints;

        public VisualConstraintCollection() {}

        /// <summary>
        /// The params array is stored as given, so an array passed in directly is shared rather
        /// than copied.
        /// </summary>
        [GeneratorIgnore]
        public VisualConstraintCollection(params VisualConstraint[] c) {
            this.Constraints = c;
        }
    }
}

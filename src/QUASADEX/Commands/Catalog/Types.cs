/*
 * Defines the catalog command objects, their result records and the qualifier types that describe
 * anchors and keywords. Each command with a SyntaxSpecification carries a grammar whose clauses
 * either assign a parsed value to a named field or call a named private method such as AddSource
 * or AddDestination, so those fields and methods must keep the names the grammar text uses.
 * Qualifiers form a tree: QualifierCombination holds a list of IQualifier elements,
 * QualifierChoice, KeywordCollection and DigestCollection build on it, and keyword, prefix,
 * separator, digest and variable qualifiers are leaves. Serialized types mark their members with
 * numeric SerializationSyntax tags.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using QUASADEX.Interfaces;
using QUASADEX.Attributes;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Database.Results;
using QUASADEX.Commands.Security;

using Common;

namespace QUASADEX.Commands.Catalog
	{
	/// <summary>
	/// The braces hold alternative clauses, each writing one field. Anchor comes either from a
	/// parsed Anchor or from an identifier passed through Translate, and the CREATE keyword alone
	/// sets Create.
	/// </summary>
	[SyntaxSpecification(@"
        {
            FOR 
            (
                Anchor . Anchor = $ .
            |
                identifier-with-suffix . Anchor = Translate($) .
            )
        |
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            CREATE . Create = 1 .
        |
            GRANT AccessControlSpecifier . Grant = $ .
        |
            REVOKE AccessControlSpecifier . Revoke = $ .
        }
    ")]
	public class AnchorSecurityCommand : AnchorCommand, ICommandWithResult
		{
		// syntax elements

		public object Anchor;
		public object Actor;
		public object Catalog;
		public bool Create;
		public AccessControlSpecifier Grant;
		public AccessControlSpecifier Revoke;
		}


	[SerializationSyntax(SyntaxIdentifier.AttachmentContentReference)]
	public class AttachmentContentReference : ContentReference
		{
		/// <summary>
		/// Tags 17 and 18 differ from the 1 and 2 that ContentReference puts on Title and
		/// ContentType, so they do not collide with the inherited fields' tags.
		/// </summary>
		[SerializationSyntax(17)]
		public AttachmentLocator Container;
		[SerializationSyntax(18)]
		public IQualifier Qualifier;
		}


	/// <summary>
	/// A locator parsed without the ON clause leaves Storage null.
	/// </summary>
	[SerializationSyntax(SyntaxIdentifier.AttachmentLocator)]
	[SyntaxSpecification(@"
        {
            KeywordCollection . Qualifier = $ .
        |
            ON CatalogSpecifier . Storage = $ .
        }
    ")]
	public class AttachmentLocator
		{
		[SerializationSyntax(1)]
		public object Storage;
		[SerializationSyntax(2)]
		public IQualifier Qualifier;
		}


	[SyntaxSpecification(@"
        {
            Anchor . Argument = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        }
    ")]
	public class CatalogAttachOpenCommand : CatalogCommand, ICommandWithResult
		{
		// syntax elements

		public object Catalog;
		public object Argument;
		}


	public class CatalogAttachResultItem
		{
		public BinaryIdentifier Anchor;
		public DateTime InsertTime;
		public DateTime UpdateTime;
		public CatalogSignatureResult Signature;
		}


	[HtmlConverter("CatalogResultToHtmlConverter")]
	public class CatalogAttachResult
		{
		public string CatalogURI;
		public BinaryIdentifier ContentKey;
		public string ContentLocator;
		public IEnumerable<BinaryIdentifier> Anchors;
		public CatalogAttachResultItem[] Items;
		public string Index;
		}


	/// <summary>
	/// FROM takes any command that implements ICommandWithResult and stores it in Query.
	/// </summary>
	[SyntaxSpecification(@"
        {
            FROM ICommandWithResult . Query = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
	public class CatalogAttachSignatureCommand : CatalogCommand
		{
		// syntax elements

		public object Actor;
		public object Query;
		}


	/// <summary>
	/// Content can come from a nested result command, a ContentSpecifier or a translated
	/// identifier. REPLACE is optional and sits between PERMISSION and the access-control list; it
	/// sets ReplacePermissions to MakeLong(1), and without it ReplacePermissions stays null. No
	/// clause assigns ContentType, Index or SignatureType, so only code that builds the command
	/// sets them.
	/// </summary>
	[SyntaxSpecification(@"
        KeywordCollection . Anchor = $ .
        {
            FROM ICommandWithResult . Content = $ .
        |
            ContentSpecifier . Content = $ .
        |
            identifier-with-suffix . Content = Translate($) .
        |
            TO CatalogSpecifier . Storage = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            PERMISSION 
            [
                REPLACE . ReplacePermissions = MakeLong(1) .
            ]
            AccessControlSpecifier . ACL = $ .
        }
    ")]
	public class CatalogAttachWriteCommand : CatalogCommand
		{
		// syntax elements

		public object Actor;
		public object Storage;
		public object Anchor;
		public object Content;
		public object ContentType;
		public object Index;
		public int SignatureType;
		public AccessControlSpecifier ACL;
		public object ReplacePermissions;
		}


	[HelpGroup("General")]
	public abstract class CatalogCommand : ICommandBase
		{
		}


	/// <summary>
	/// NotBefore and NotAfter have no clause here, so only code that builds the command sets them.
	/// </summary>
	[SyntaxSpecification(@"
        KeywordCollection . Anchor = $ .
        {
            TYPE ContentTypeCollection . ContentTypes = $ .
        |
            INDEX general-string . Index = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        }
    ")]
	public class CatalogDetachCommand : CatalogCommand
		{
		// syntax elements

		public object Catalog;
		public object Anchor;
		public object Actor;
		public object ContentTypes;
		public string Index;
		public object NotAfter;
		public object NotBefore;
		}


	[HtmlConverter]
	public class CatalogDomainInfo
		{
		public string Domain;
		public object Storage;
		}


	[SyntaxSpecification(@"
        AttachmentLocator . Locator = $ .
    ")]
	public class CatalogGetStreamCommand : CatalogCommand, ICommandWithStreamResult
		{
		public object Locator;
		}
		

	/// <summary>
	/// Each FROM clause calls AddSource and appends to Sources, while the other clauses write a
	/// single field. FORCE stores MakeLong(1) in Force, and Force stays null when FORCE is absent.
	/// Action and Parameters have no clause.
	/// </summary>
	[SyntaxSpecification(@"
        {
            FROM NamespacePathSpecifier . AddSource($) .
        |
            TO CatalogSpecifier . Destination = $ .
        |
            AS IdentitySpecifier . Signer = $ .
        |
            INDEX LabelSyntax . PublicationIndex = $ . 
        |
            HEADER
            (
                LOGO LabelSyntax . LogoResource = $ .
            )
        |
            FORCE . Force = MakeLong(1) .
        }
    ")]
	public class CatalogImportCommand : CatalogCommand
		{
		// syntax elements

		public object Action;
		public object Destination;
		public object Signer;
		public object PublicationIndex;
		public object LogoResource;
		public object Force;
		public object Parameters;

		/// <summary>
		/// The grammar names this method, and it relies on Sources being created by its field
		/// initializer, which runs before any constructor, so no null check is needed.
		/// </summary>
		private void AddSource(object source)
			{
			Sources.Add(source);
			}

		public List<object> Sources = new List<object>();
		}


	public class CatalogImportCounter
		{
		public string Counter;
		public int Value;
		}


	public class  CatalogImportAttachmentResult
		{
		public object Anchor;
		public object ContentType;
		}


	[HtmlConverter("CatalogResultToHtmlConverter")]
	public class CatalogImportResult
		{
		public CatalogImportCounter[] Counters;
		}


	[SyntaxSpecification(@"
        identifier-with-suffix . Argument = Translate($) .
        {
            ON CatalogSpecifier . Catalog = $ .
        |
            TIMEOUT LabelSyntax . Timeout = $ .
        }
    ")]
	public class CatalogNotifyWaitCommand : CatalogCommand, ICommandWithResult
		{
		// syntax elements

		public object Catalog;
		public object Argument;
		public object Timeout;
		}


	/// <summary>
	/// TO and ON both go through AddDestination, so they accumulate destinations instead of
	/// replacing each other. Source comes from a translated identifier or from a nested command
	/// with a publication result.
	/// </summary>
	[SyntaxSpecification(@"
        {
            identifier-with-suffix . Source = Translate($) .
        |
            FROM ICommandWithPublicationResult . Source = $ .
        |
            TO CatalogSpecifier . AddDestination($) .
        |
            ON CatalogSpecifier . AddDestination($) .
        |
            AS IdentitySpecifier . Signer = $ .
        |
            PERMISSION AccessControlSpecifier . ACL = $ .
        }
    ")]
	public class CatalogPublishCommand : CatalogCommand, ICommandWithResult
		{
		// syntax elements

		public object Destination;
		public object Source;
		public object Signer;
		public object ACL;

		public CatalogPublishCommand()
			{
			}


		/// <summary>
		/// Lets code build a publish command without the grammar; destination may be a single
		/// specifier or a CatalogSpecifierCollection.
		/// </summary>
		public CatalogPublishCommand(object source, object destination)
			{
			Source = source;
			Destination = destination;
			}


		/// <summary>
		/// Turns a single destination into a collection on the second call. Example: TO a gives
		/// Destination = a; ON b then replaces it with a collection holding a and b; a third TO c
		/// appends c to that same collection. If the first argument is itself a
		/// CatalogSpecifierCollection, later arguments are appended into it.
		/// </summary>
		private void AddDestination(object argument)
			{
			if( Destination == null )
				{
				Destination = argument;
				}
			else if( Destination is CatalogSpecifierCollection collection )
				{
				collection.Specifiers.Add(argument);
				}
			else
				{
				Destination = new CatalogSpecifierCollection(Destination, argument);
				}
			}
		}


	[HtmlConverter("CatalogResultToHtmlConverter")]
	public class CatalogPublishResult
		{
		public object Record;
		public string ContentLocator;
		public IEnumerable<BinaryIdentifier> Anchors;
		public CatalogAttachResultItem[] Items;
		public BinaryIdentifier ContentKey;
		public StorageLocator StorageLocator;
		public ContentSpecifier EncodedPublication;
		}


	[SyntaxSpecification(@"KeywordCollection . Argument = $ .")]
	public class CatalogQualifierParseCommand : CatalogCommand
		{
		// syntax elements 
 
		public object Argument;
		}


	/// <summary>
	/// Abstract base for search result lists. Items holds header-level entries of any derived item
	/// type, Predecessor can point to another container to form a chain, and Pagination carries
	/// paging data. Items has no initializer and is null until assigned.
	/// </summary>
	[HtmlConverter("CatalogResultToHtmlConverter")]
	[HtmlDecorator("CatalogResultDecorationManager")]
	public abstract class CatalogResultContainer
		{
		public List<CatalogResultItemHeader> Items;

		public string CatalogURI;
		public CatalogResultContainer Predecessor;
		public RecordSetPaginationResult Pagination;
		}


	public class CatalogResultCollection : CatalogResultContainer, IRecordSource
		{
		// IRecordSource members

		public Type GetRecordType()
			{
			return typeof(CatalogResultItem);
			}


		/// <summary>
		/// Returns the Items list itself, so callers see later changes and get null when Items was
		/// never set.
		/// </summary>
		public IEnumerable<Object> GetRecords()
			{
			return Items;
			}
		}


	public class CatalogHtmlResultCollection : CatalogResultContainer
		{
		}


	public class CatalogUriResultCollection : CatalogResultContainer
		{
		}


	[HtmlConverter("CatalogResultToHtmlConverter")]
	public abstract class CatalogResultItemHeader
		{
		/// <summary>
		/// Starts as an empty list so signatures can be added without a null check. The copy
		/// constructor shares this list instead of duplicating it.
		/// </summary>
		public List<SignatureInformation> Signatures = new List<SignatureInformation>();

		public BinaryIdentifier Anchor;
		public string Index;
		public ContentType ContentType;

		public BinaryIdentifier ContentKey;
		public BinaryIdentifier PublicationKey;

		public DateTime InsertTime;
		public DateTime UpdateTime;

		public StereoTypes.SignatureStatus Status;
		public Commands.Publication.PublicationDescriptor Descriptor;

		public object ContentOrigin;
		public string CatalogURI;
		public double Score;
		public object Trust;


		public CatalogResultItemHeader()
			{
			}


		/// <summary>
		/// Reference fields are copied by reference, so Signatures, the keys and Descriptor are
		/// shared with other. ContentOrigin, CatalogURI, Score and Trust are not copied and keep
		/// their defaults: null, null, 0.0 and null.
		/// </summary>
		[GeneratorIgnore]
		public CatalogResultItemHeader(CatalogResultItemHeader other)
			{
			this.Anchor = other.Anchor;
			this.Index = other.Index;
			this.ContentType = other.ContentType;
			this.ContentKey = other.ContentKey;
			this.PublicationKey = other.PublicationKey;
			this.InsertTime = other.InsertTime;
			this.UpdateTime = other.UpdateTime;
			this.Status = other.Status;
			this.Signatures = other.Signatures;
			this.Descriptor = other.Descriptor;
			}


		/// <summary>
		/// Returns the runtime type's name, so a CatalogUriResultItem prints as
		/// "CatalogUriResultItem" and not as any field value.
		/// </summary>
		public override string ToString()
			{
			return GetType().Name;
			}
		}

	/// <summary>
	/// Each ON clause adds a source through AddSource, and TOP converts its number with MakeLong.
	/// ACCEPT SIGNER takes an identifier, a number or an email, each converted in its own way
	/// before AddAcceptSigner, and ACCEPT CONTENT adds a content key. FORWARD and BACKWARD both
	/// write Direction. Scopes, ContentType, NotAfter, NotBefore, DeferContent, NoDefaultIdentity
	/// and Pagination have no clause.
	/// </summary>
	[SyntaxSpecification(@"
        KeywordCollection . Argument = $ .
        {
            ON CatalogSpecifier . AddSource($) .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            TOP number . MaximumCount = MakeLong($) .
        |
            SKIP LabelSyntax . Skip = $ .
        |
            FORMAT CatalogSearchResultFormat . Format = $ .
        |
            METHOD CatalogSearchMethod . Method = $ .
        |
            ACCEPT 
            (
                SIGNER
                (
                    identifier-with-suffix . AddAcceptSigner(Translate($)) .
                |
                    number . AddAcceptSigner(MakeLong($)) .
                |
                    email . AddAcceptSigner(MakeString($)) .
                )
            |
                CONTENT 
                general-string . AddAcceptContentKey(MakeString($)) .
            )
        |
            FORWARD . Direction = MakeString($) .
        |
            BACKWARD . Direction = MakeString($) . 
        }
    ")]
	public class CatalogSearchCommand : CatalogCommand, ICommandWithCatalogResult
		{
		// syntax elements

		public List<object> Sources = new List<object>();

		public object Actor;
		public object Argument;
		public object ContentType;
		public CatalogSearchScope[] Scopes;
		public object Skip;
		public object MaximumCount;
		public object NotAfter;
		public object NotBefore;
		public CatalogSearchResultFormat Format;
		public List<object> AcceptSigners;
		public CatalogSearchMethod Method;
		public List<object> AcceptContentKeys;
		public bool DeferContent;
		public bool NoDefaultIdentity;
		public object Direction;
		public Object Pagination;

		
		/// <summary>
		/// Fluent form for building a search in code. A null source is skipped, unlike the
		/// grammar's AddSource, which appends whatever it gets; WithSource(null).WithSource(x)
		/// leaves one source.
		/// </summary>
		public CatalogSearchCommand WithSource(object source)
			{
			if( source != null )
				{
				Sources.Add(source);
				}
			return this;
			}


		private void AddSource(object argument)
			{
			Sources.Add(argument);
			}


		/// <summary>
		/// Creates the list on first use, so AcceptSigners stays null, not empty, when no ACCEPT
		/// SIGNER clause appeared.
		/// </summary>
		private void AddAcceptSigner(object argument)
			{
			if( AcceptSigners == null )
				{
				AcceptSigners = new List<object>();
				}
			AcceptSigners.Add(argument);
			}


		/// <summary>
		/// Same lazy creation as AddAcceptSigner: AcceptContentKeys is null until the first ACCEPT
		/// CONTENT key.
		/// </summary>
		private void AddAcceptContentKey(object argument)
			{
			if( AcceptContentKeys == null )
				{
				AcceptContentKeys = new List<object>();
				}
			AcceptContentKeys.Add(argument);
			}
		}


	/// <summary>
	/// The search method types carry no fields, so the chosen subclass is the whole choice; the
	/// result formats and scopes below follow the same pattern.
	/// </summary>
	public abstract class CatalogSearchMethod
		{
		}


	public class CatalogSearchProviderMethod : CatalogSearchMethod
		{
		}


	[SyntaxSpecification]
	public class CatalogSearchKeywordMethod : CatalogSearchMethod
		{
		}


	public class CatalogSearchAttachmentMethod : CatalogSearchMethod
		{
		}


	public abstract class CatalogSearchResultFormat
		{
		}


	[SyntaxSpecification]
	public class CatalogSearchDefaultResultFormat : CatalogSearchResultFormat
		{
		}


	[SyntaxSpecification]
	public class CatalogSearchHtmlFormat : CatalogSearchResultFormat
		{
		}


	[SyntaxSpecification]
	public class CatalogSearchSessionUriFormat : CatalogSearchResultFormat
		{
		}


	[SyntaxSpecification]
	public class CatalogSearchPublicationFormat : CatalogSearchResultFormat
		{
		}


	public abstract class CatalogSearchScope
		{
		}


	public class WorkspaceSearchScope : CatalogSearchScope
		{
		}


	public class DomainSearchScope : CatalogSearchScope
		{
		}


	public class GlobalSearchScope : CatalogSearchScope
		{
		}


	/// <summary>
	/// No grammar is attached, so this command and CatalogServiceSearchCommand are filled only by
	/// code.
	/// </summary>
	public class CatalogServicePromoteCommand : CatalogCommand
		{
		public object Actor;
		public object Catalog;
		public object Argument;
		public object Keywords;
		public object PublicationKey;
		public object ServiceIdentifier;
		public object[] ServiceTypes;
		public object Permissions;
		public object ExistingPublication;
		}


	public class CatalogServiceSearchCommand : CatalogCommand
		{
		public object Actor;
		public object Catalog;
		public object Keyword;
		public DateTime LastAttachment;
		}


	/// <summary>
	/// Identifiers go through Translate, dotted and URL strings through MakeString, and a plain
	/// number or HANDLE number through MakeLong, so HANDLE 5 and 5 give the same Argument. A nested
	/// storage-result command is stored directly, and SUPERIOR or DEFAULT call methods that store a
	/// new locator object.
	/// </summary>
	[SyntaxSpecification(@"
        (
            identifier-with-suffix . Argument = Translate($) .
        |
            dotted-string . Argument = MakeString($) .
        |
            number . Argument = MakeLong($) .
        |
            HANDLE number . Argument = MakeLong($) .
        |
            url-string . Argument = MakeString($) .
        |
            ICommandWithStorageResult . Argument = $ .
        |
            SUPERIOR . SetSuperior() .
        |
            DEFAULT . SetDefault() .
        )
    ")]
	public sealed class CatalogSpecifier
		{
		public object Argument;

		private void SetSuperior() => Argument = new Storage.SuperiorStorageLocator();
		private void SetDefault() => Argument = new Storage.DefaultStorageLocator();
		}


	public class CatalogSpecifierCollection
		{
		public List<object> Specifiers;


		public CatalogSpecifierCollection()
			{
			Specifiers = new List<object>();
			}


		/// <summary>
		/// params lets callers pass specifiers directly, as AddDestination does with two; the array
		/// is copied into a new list, so later additions don't touch the caller's array.
		/// </summary>
		public CatalogSpecifierCollection(params object[] arguments)
			{
			Specifiers = new List<object>(arguments);
			}
		}


	[SyntaxSpecification(@"
        KeywordCollection . Argument = $ .
    ")]
	public class CatalogTranslateKeywordsCommand : CatalogCommand
		{
		// syntax elements

		public object Argument;
		
		}


	/// <summary>
	/// Title and ContentType use tags 1 and 2; the serialized subclasses use higher tags (16, 17,
	/// 18) for their own fields.
	/// </summary>
	[HtmlConverter]
	public abstract class ContentReference
		{
		[SerializationSyntax(1)]
		public object Title;
		[SerializationSyntax(2)]
		public string ContentType;
		}
		

	public class DigestCollection : QualifierChoice
		{
		/// <summary>
		/// Filters Elements lazily to the DigestQualifier entries and yields their Digest arrays.
		/// Other qualifier kinds are skipped, and the result reflects Elements at the time it is
		/// enumerated.
		/// </summary>
		public IEnumerable<Byte[]> Digests
			{
			get
				{
				return this.Elements.OfType<DigestQualifier>().Select(q => q.Digest);
				}
			}


		public DigestCollection()
			{
			}


		/// <summary>
		/// AddRange bypasses AddElement, so null entries in elements are kept; a null elements
		/// argument throws ArgumentNullException.
		/// </summary>
		public DigestCollection(IEnumerable<IQualifier> elements)
			{
			Elements.AddRange(elements);
			}


		/// <summary>
		/// Like Digests, but yields the qualifiers themselves rather than their byte arrays.
		/// </summary>
		public IEnumerable<DigestQualifier> GetDigests()
			{
			return this.Elements.OfType<DigestQualifier>();
			}
		}


	[SerializationSyntax(SyntaxIdentifier.DigestQualifier)]
	public class DigestQualifier : Qualifier
		{
		[SerializationSyntax(1)]
		public byte[] Digest;
		
		public DigestQualifier()
			{
			}
		

		[GeneratorIgnore]
		public DigestQualifier(string text)
			{
			Digest = text.ToSHA256();
			}


		[GeneratorIgnore]
		public DigestQualifier(byte[] d)
			{
			// Stores the caller's array without copying it, so later changes to that array show in
			// Digest.
			Digest = d;
			}
		}


	public class EmptyQualifier: Qualifier, ISimpleQualifier
		{
		public string GetValue()
			{
			return String.Empty;
			}
		}


	/// <summary>
	/// Element is a named rule: a general string becomes a keyword through MakeKeyword, and an
	/// identifier becomes a VariableQualifier through MakeVariable; the inherited AddElement adds
	/// both. The collection is either one Element or a parenthesized group, which adds one element
	/// per entry.
	/// </summary>
	[SerializationSyntax(SyntaxIdentifier.KeywordCollection)]
	[SyntaxSpecification(@"
        Element =
        (
            general-string . AddElement(MakeKeyword($)) .
        |
            identifier-with-suffix . AddElement(MakeVariable(Translate($))) .
        );

        Element
        |
        '(' { Element } ')'
    ")]
	[HtmlConverter("QualifierToHtmlConverter")]
	public class KeywordCollection : QualifierChoice
		{
		public KeywordCollection()
			{ // needed by Invocator
			}


		public KeywordCollection(IEnumerable<IQualifier> list)
			{
			this.Elements.AddRange(list);
			}


		[GeneratorIgnore]
		public KeywordCollection WithKeywords(params IQualifier[] list)
			{
			this.Elements.AddRange(list);
			return this;
			}

		/// <summary>
		/// The grammar names this method; it wraps the translated identifier in a VariableQualifier
		/// instead of a keyword.
		/// </summary>
		private IQualifier MakeVariable(IAssetOrVariableIdentifier id) => new VariableQualifier(id);		
		}


	[SerializationSyntax(SyntaxIdentifier.KeywordQualifier)]
	public class KeywordQualifier : Qualifier, ISimpleQualifier
		{
		[SerializationSyntax(1)]
		public string Keyword;
		[SerializationSyntax(2)]
		public Int64 Score;
		
		public KeywordQualifier()
			{
			}

		/// <summary>
		/// Rejects null, empty and whitespace-only text with ArgumentException, so "  " throws, and
		/// sets Score to 1 by default.
		/// </summary>
		public KeywordQualifier(string keyword)
			{
			if( String.IsNullOrWhiteSpace(keyword) )
				{
				throw new ArgumentException("E2228-10: non-empty keyword required.");
				}
		
			Keyword = keyword;
			Score = 1;
			}
			

		/// <summary>
		/// Chains to the one-argument constructor first, so validation and the default Score of 1
		/// run before score replaces it; (5, "x") ends with Score 5.
		/// </summary>
		public KeywordQualifier(Int64 score, string keyword) : this(keyword)
			{
			Score = score;
			}
			

		/// <summary>
		/// Returns a lowercased copy using the current culture, while the stored Keyword keeps its
		/// case. After the parameterless constructor Keyword is null, and this call then throws
		/// NullReferenceException.
		/// </summary>
		public string GetValue() => Keyword.ToLower();
		}

	public class ManifestCacheGetCommand
		{
		}

	[SyntaxSpecification(@"
        {
            Anchor . Anchor = $ .
        |
            ManifestCacheWriteParameters . Write = $ .
        }
    ")]
	public class ManifestCacheInjectCommand : ManifestCommand, 
		ICommandWithResult
		{
		public Object Anchor;
		public Cache.ManifestCacheWriteParameters Write;
		}


	public class ManifestCacheLookupCommand : ManifestCommand
		{
		public Object Anchor;
		public Cache.ManifestCacheWriteParameters Write;
		}


	/// <summary>
	/// Each general string calls AddArgument, so arguments pile up in the order given.
	/// </summary>
	[SyntaxSpecification(@"
        {
            general-string . AddArgument(MakeString($)) .
        }
    ")]
	[CommandSelectionPriority(1)]
	public class ManifestCacheStatusCommand : ManifestCommand, ICommandWithResult
		{
		public List<String> Arguments = new List<String>();

		/// <summary>
		/// Fluent counterpart of AddArgument for code. It has no null check, so a null argument is
		/// stored.
		/// </summary>
		public ManifestCacheStatusCommand WithArgument(String argument)
			{
			Arguments.Add(argument);
			return this;
			}

		private void AddArgument(string argument) => Arguments.Add(argument);		
		}


	public abstract class ManifestCommand
		{
		}


	public class MultiAnchor : Commands.Namespace.Anchor
		{
		public List<IQualifier> Elements = new List<IQualifier>();


		public MultiAnchor()
			{
			}


		/// <summary>
		/// Copies every element of the digest collection, not only the DigestQualifier entries,
		/// into this anchor's own list; the qualifier objects themselves are shared. A null digests
		/// argument throws NullReferenceException.
		/// </summary>
		public MultiAnchor(DigestCollection digests)
			{
			Elements.AddRange(digests.Elements);
			}
		}


	public class NamespaceContentReference : ContentReference
		{
		public string BaseURI;
		public string RelativePath;
		}


	public class OverlayContentReference : ContentReference
		{
		public ContentReference Container;
		public object Overlay;
		}


	[SerializationSyntax(SyntaxIdentifier.PrefixQualifier)]
	public class PrefixQualifier : Qualifier, ISimpleQualifier
		{
		[SerializationSyntax(1)]
		public string Prefix;

		public PrefixQualifier()
			{
			}


		public PrefixQualifier(string p)
			{
			Prefix = p;
			}

		public string GetValue()
			{
			return Prefix;
			}
		}


	[HtmlConverter("QualifierToHtmlConverter")]
	public abstract class Qualifier : IQualifier
		{
		}


	public class QualifierChoice : QualifierCombination
		{
		public QualifierChoice()
			{ // needed by Invocator
			}


		/// <summary>
		/// Replaces the initialized empty list with a new list copied from qlist, so later changes
		/// to the source sequence are not seen and null entries are kept. A null qlist throws
		/// ArgumentNullException.
		/// </summary>
		public QualifierChoice(IEnumerable<IQualifier> qlist)
			{
			Elements = qlist.ToList<IQualifier>();
			}
		}


	public abstract class QualifierCombination: Qualifier, ICompositeQualifier
		{
		/// <summary>
		/// Serialized under tag 1 and starts empty, so derived types can add elements without a
		/// null check.
		/// </summary>
		[SerializationSyntax(1)]
		public List<IQualifier> Elements = new List<IQualifier>();

		
		protected QualifierCombination()
			{ // default constructor needed by Invocator
			}


		/// <summary>
		/// Null is ignored, so lists built only through this method hold no null entries.
		/// </summary>
		public void AddElement(IQualifier element)
			{
			if( element != null )
				{
				Elements.Add(element);
				}
			}


		[GeneratorIgnore]
		public QualifierCombination WithElement(IQualifier e)
			{
			AddElement(e);
			return this;
			}


		[GeneratorIgnore]
		public QualifierCombination WithElements(IEnumerable<IQualifier> list)
			{
			// A null list does nothing and returns this unchanged; each entry goes through
			// AddElement, so nulls inside the list are dropped.
			if( list != null )
				{
				foreach( IQualifier c in list )
					AddElement(c);
				}
	
			return this;
			}


		[GeneratorIgnore]
		public QualifierCombination WithKeyword(string keyword)
			{
			// A blank keyword throws ArgumentException from KeywordQualifier's constructor before
			// anything is added.
			AddElement(new KeywordQualifier(keyword));
			return this;
			}


		[GeneratorIgnore]
		public QualifierCombination WithPrefix(string prefix)
			{
			// Always adds an element, even for a null prefix, since the PrefixQualifier wrapper
			// itself is not null.
			AddElement(new PrefixQualifier(prefix));
			return this;
			}


		[GeneratorIgnore]
		public QualifierCombination WithSeparator(string separator)
			{
			AddElement(new QualifierSeparator(separator));
			return this;
			}


		[GeneratorIgnore]
		public QualifierCombination WithSuffix(string suffix)
			{			
			// Stores the suffix as a PrefixQualifier, the same element type WithPrefix adds;
			// unlike WithPrefix, a null suffix adds nothing.
			if( suffix != null )
				{
				AddElement(new PrefixQualifier(suffix));
				}
		
			return this;
			}

		[GeneratorIgnore]
		public IEnumerable<IQualifier> GetElements() => Elements;
		}


	public class QualifierOptional : Qualifier
		{
		/// <summary>
		/// The constructor sets this, and the private setter keeps code outside the class from
		/// changing it.
		/// </summary>
		public IQualifier Inner { get; private set; }


		public QualifierOptional(IQualifier inner)
			{
			this.Inner = inner;
			}
		}


	[SerializationSyntax(SyntaxIdentifier.QualifierSeparator)]
	public class QualifierSeparator : Qualifier, ISimpleQualifier
		{
		/// <summary>
		/// Serialized as tag 1 though its setter is private; outside the class it is set only
		/// through the one-argument constructor.
		/// </summary>
		[SerializationSyntax(1)]
		public string Value
			{
			get; private set;
			}


		public QualifierSeparator()
			{
			}


		public QualifierSeparator(string value)
			{
			this.Value = value;
			}

		public string GetValue()
			{
			return Value;
			}
		}


	[SerializationSyntax(SyntaxIdentifier.QualifierSequence)]
	public class QualifierSequence : QualifierCombination
		{
		}


	public class RelativeContentReference : ContentReference
		{
		public ContentReference Left;
		public string RelativeURI;
		}


	[SerializationSyntax(SyntaxIdentifier.StreamContentReference)]
	public class StreamContentReference : ContentReference
		{
		[SerializationSyntax(16)]
		public StreamLocator Locator;


		public StreamContentReference()
			{
			}


		public StreamContentReference(StreamContentReference other)
			{
			// Copies only Title and ContentType; Locator is left null.
			this.ContentType = other.ContentType;
			this.Title = other.Title;
			}
		}


	public class VariableQualifier : Qualifier
		{
		public IAssetOrVariableIdentifier Argument;

		public VariableQualifier()
			{
			}
		

		public VariableQualifier(IAssetOrVariableIdentifier argument)
			{
			Argument = argument;
			}


		public override string ToString()
			{
			// Formats as the type name with the argument in parentheses, as in
			// VariableQualifier(x); a null Argument gives "VariableQualifier()", since null
			// concatenates as an empty string.
			return GetType().Name + "(" + Argument?.ToString() + ")"; 
			}
		}


	public class WeightedQualifier : Qualifier
		{
		public double Weight;
		}
	}

/*
 * Declares the identity command, condition, locator, selector, reference and result types. During
 * parsing, grammar-bearing commands are filled by assignments and by private helpers that append
 * to lists, create lists on first use, or wrap a value in a locator object. Several commands also
 * expose public With methods that return the command, so chained code can set the same values.
 * IdentitySpecifier is the shared rule other grammars use to name an identity, reducing each
 * accepted form to a single Argument. IdentityReference and the selector classes are plain values:
 * references carry serialization ids and static well-known names, and selectors split an email or
 * domain string into parts.
 */
namespace QUASADEX.Commands.Identity
{
   using QUASADEX.Attributes;
   using QUASADEX.Commands.Platform;
   using QUASADEX.Commands.Platform.Specifiers;
   using QUASADEX.Commands.Publication;
   using QUASADEX.Interfaces;
   using QUASADEX.Language.Abstract;
   using QUASADEX.StereoTypes.Information;
   using Security;
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Common;
   using QUASADEX.Commands.Identity.Parameters;
   using QUASADEX.Commands.Publication.Elements;

   /// <summary>
   /// RequestedName comes first and is required. The AS and BY clauses may then follow in any order
   /// and repeat, with the last of each kept; BY values pass through Translate before being stored.
   /// </summary>
   [SyntaxSpecification(@"
        general-string . RequestedName = $ .
        {
            AS IdentitySpecifier . HostingIdentity = $ .
        |
            BY identifier-with-suffix . Authentication = Translate($) .
        }
    ")]
   public class IdentityAcquireCommand
   : IdentityCommand
   , ICommandWithIdentityResult
   , ICommandWithResult
   {
      /// <summary>
      /// The grammar assigns HostingIdentity from the AS clause.
      /// </summary>
      public Object
      HostingIdentity;

      public String
      RequestedName;

      public Object
      Authentication;
   }

   public class IdentityAnnounceCommand
   : IdentityCommand
   {
   }

   [HelpGroup("General")]
   public abstract class IdentityCommand : ICommandBase
   {
   }

   public abstract class IdentityCondition
   : IConditionSyntax
   , IExpressionFactor
   {
   }

   [SyntaxSpecification]
   public class IdentityIsGoodForTraffic
   : IdentityCondition
   {
   }

   public class IdentityIsGoodForSessionOwner
   : IdentityCondition
   {
   }

   [SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Actor = $ .
        |
            SCOPE general-string . Realm = MakeString($) .
        |
            USERNAME general-string . UserName = $ .
        |
            PASSWORD PLAIN general-string . Password = MakeString($) .
        }
    ")]
   public class IdentityCredentialCreateCommand
   : IdentityCommand
   , ICommandWithResult
   , ICommandWithCredentialResult
   {
      /// <summary>
      /// No clause in the grammar assigns Kind, so it stays null unless code sets it.
      /// </summary>
      public Object
      Kind;

      /// <summary>
      /// Actor is a property, unlike the other members, and the AS clause assigns it.
      /// </summary>
      public Object
      Actor { get; set; }

      public Object
      Realm;

      public String
      UserName;

      /// <summary>
      /// PASSWORD PLAIN stores the string through MakeString, whereas USERNAME assigns the parsed
      /// value directly.
      /// </summary>
      public Object
      Password;
   }

   [SyntaxSpecification]
   public class IdentityGetDefaultCommand
   : IdentityCommand
   , ICommandWithIdentityResult
   , ICommandWithResult
   {
      public Object
      Purpose;
   }

   public abstract class IdentityInformationElement
   : PublicationElement
   {
   }

   [HtmlConverter("IdentityToHtmlConverter")]
   public class IdentityInformationResult
   {
      public String
      URI;

      public String
      QualifiedName;

      public String
      AssignedName;

      public String
      CommonName;

      public ContentSpecifier
      Trust;

      public IIdentityReference
      Reference;

      public String
      UserCatalogURI;

      public Object[]
      RequestedItems;
   }

   /// <summary>
   /// Every clause is optional and repeatable. Argument keeps the last identity-like value given,
   /// while the keyword clauses append kinds to KindRequested in statement order. For example, NAME
   /// MAIL yields a common name kind followed by a mail relay settings kind.
   /// </summary>
   [SyntaxSpecification(@"
        {
            identifier-with-suffix . Argument = Translate($) .
        |
            email . Argument = MakeString($) .
        |
            number . Argument = MakeLong($) .
        |
            FROM ICommandWithIdentityResult . Argument = $ .
        |
            PRESENCE . AddPresence() .
        |
            MAIL . AddMail() .
        |
            NAME . AddCommonName() .
        |
            DESCRIPTION . AddDescription() .
        |
            ALL . AddAll() .
        |
            CREDENTIAL ISupportBasicCredentials . AddKindRequested($) .
        |
            WITH general-string . AddKindRequested(MakeString($)) .
        |
            FORMAT LabelSyntax . Format = $ .
        }
    ")]
   [SerializationSyntax((SyntaxIdentifier)(Int32)BasicSyntax.IdentityInquiryCommand)]
   public class IdentityInquiryCommand
   : IdentityCommand
   , ICommandWithResult
   {
      /// <summary>
      /// Serialization ids 1 to 5 fix the wire order of these fields; changing an id breaks round
      /// trips with existing serialized commands.
      /// </summary>
      [SerializationSyntax(1)]
      public Object
      Argument;

      [SerializationSyntax(2)]
      public List<Object>
      KindRequested;

      /// <summary>
      /// No clause in the grammar assigns Instance or Actor, so after parsing both stay null unless
      /// code sets them.
      /// </summary>
      [SerializationSyntax(3)]
      public Object
      Instance;

      [SerializationSyntax(4)]
      public Object
      Actor;

      [SerializationSyntax(5)]
      public Object
      Format;

      public IdentityInquiryCommand()
      {
      }

      /// <summary>
      /// Sets only Argument; kinds can be added afterwards through WithAll or WithKind.
      /// </summary>
      public IdentityInquiryCommand(Object argument)
      {
         Argument = argument;
      }

      /// <summary>
      /// Appends all four kinds on every call, so calling it twice lists each kind twice.
      /// </summary>
      public IdentityInquiryCommand
      WithAll()
      {
         AddAll();

         return this;
      }

      /// <summary>
      /// Appends the given value as it is, with no filtering, so a null is added as a null entry.
      /// </summary>
      public IdentityInquiryCommand
      WithKind(Object argument)
      {
         AddKindRequested(argument);

         return this;
      }

      /// <summary>
      /// These helpers are reached from the grammar actions and are excluded from generation.
      /// </summary>
      [GeneratorIgnore]
      private void
      AddPresence() => AddKindRequested(new PersonaPresenceInformation());

      [GeneratorIgnore]
      private void
      AddCommonName() => AddKindRequested(new PersonaCommonNameInformation());

      [GeneratorIgnore]
      private void
      AddDescription() => AddKindRequested(new PersonaDescriptionInformation());

      [GeneratorIgnore]
      private void
      AddMail() => AddKindRequested(new MailRelaySettingsInformation());

      [GeneratorIgnore]
      private void
      AddKindRequested(Object argument)
      {
         // KindRequested stays null until the first kind is added, so a command with no kinds
         // carries null rather than an empty list.
         KindRequested = KindRequested ?? new List<Object>();
         KindRequested.Add(argument);
      }

      [GeneratorIgnore]
      private void
      AddAll()
      {
         // AddAll requests name, presence, description and mail relay settings in that order;
         // AddMail is not called here but adds the same kind.
         AddCommonName();
         AddPresence();
         AddDescription();
         AddKindRequested(new MailRelaySettingsInformation());
      }
   }

   public class IdentityKeyResult
   {
      public String
      KeyID;

      public Boolean
      HasPrivateKey;

      public String
      Name;

      public Boolean
      IsTrustedName;

      public String
      TrustX;
   }

   /// <summary>
   /// Items starts as an empty list, so GetRecords returns an empty sequence rather than null
   /// unless Items is replaced. GetRecordType reports IdentityKeyResult as the record type.
   /// </summary>
   public class IdentityKeyResultCollection
   : IRecordSource
   {
      public List<IdentityKeyResult>
      Items = new List<IdentityKeyResult>();

      public Type
      GetRecordType()
      =>
      typeof(IdentityKeyResult);

      public IEnumerable<Object>
      GetRecords()
      =>
      Items;
   }

   /// <summary>
   /// Each clause overwrites What, so when several keywords or dashed strings are given only the
   /// last one is kept.
   /// </summary>
   [SyntaxSpecification(@"
        {
            KEY . What = MakeString($) .
        |
            DOMAIN . What = MakeString($) .
        |
            DEVICE . What = MakeString($) .
        |
            dashed-string . What = MakeString($) .
        }
    ")]
   public class IdentityListCommand
   : IdentityCommand
   , ICommandWithResult
   {
      public String
      What;
   }

   [HtmlConverter("IdentityToHtmlConverter")]
   public abstract class IdentityLocator
   {
      public Object
      Name;

      public Object
      AuthorityKeyIdentifier;

      /// <summary>
      /// Returns this so a name can be set inside an expression.
      /// </summary>
      public IdentityLocator
      WithName(String name)
      {
         Name = name;

         return this;
      }
   }

   [HtmlConverter("IdentityToHtmlConverter")]
   public class IdentityLocatorCollection
   {
      public List<IdentityLocator>
      Locators = new List<IdentityLocator>();
   }

   [SyntaxSpecification(@"
        LabelSyntax . Argument = $ .
    ")]
   public class IdentityLookupCommand
   : IdentityCommand
   , ICommandWithResult
   {
      public Object
      Argument;
   }

   public class IdentityManagerGetCommand
   : IdentityCommand
   , ICommandWithResult
   {
   }

   public class IdentityMapPrincipalCommand
   : IdentityCommand
   {
      public Object
      Argument;
   }

   public class IdentityOpenByNameCommand
   : IdentityCommand
   {
      public String
      Name;
   }

   /// <summary>
   /// Trust is a helper rule that passes a StereoType to AddStatus. Exactly one locator form comes
   /// first: a plain name, a typed locator, a configuration key, the session owner, or a translated
   /// identifier, each stored in Locator. Option clauses may then repeat in any order, and the
   /// TRUST clause takes a comma list.
   /// </summary>
   [SyntaxSpecification(@"
        Trust = StereoType . AddStatus($) .
        ;

        (
            general-string . SetNameString($) .
        |
            LOCAL LocalIdentityLocator . Locator = $ .
        |
            CUBE CubeIdentityLocator . Locator = $ .
        |
            DEVICE DeviceIdentityLocator . Locator = $ .
        |
            MANAGER ManagerIdentityLocator . Locator = $ .
        |
            TEMPORARY TemporaryIdentityLocator . Locator = $ . 
        |
            REMOTE RemoteIdentityLocator . Locator = $ .
        |
            CONFIGURATION general-string . SetConfigurationLocator($) .
        |
            CURRENT . SetSessionOwnerArgument() .
        |
            identifier-with-suffix . Locator = Translate($) .
        )
        {
            CREATE . ForceCreate = 1 .
        |
            STORE 
            (   
                identifier-with-suffix . KeyStore = Translate($) . 
            |
                ICommandWithKeyStoreResult . KeyStore = $ .
            )
        |
            COLLECTION identifier-with-suffix . Collection = Translate($) .
        |
            TRUST Trust { ',' Trust }
        |
            SET DEFAULT . SetDefault = 1 .
        |
            AS IdentitySpecifier . HostIdentity = $ .
        |
            KEY LABEL general-string . KeyLabel = $ .
        }
    ")]
   public class IdentityOpenCommand
   :  IdentityCommand
   ,  ICommandWithIdentityResult
   ,  ICommandWithResult
   {
      public Object
      Locator;

      public Object
      KeyStore;

      public Object
      Collection;

      /// <summary>
      /// The CREATE and SET DEFAULT clauses assign 1 to these Booleans; without those clauses both
      /// stay false.
      /// </summary>
      public Boolean
      ForceCreate;

      public Boolean
      SetDefault;

      public Object
      HostIdentity;

      /// <summary>
      /// Not set by the grammar above.
      /// </summary>
      public Object
      CallerIdentity;

      public List<Object>
      ExplicitIntents = new List<Object>();

      public String
      KeyLabel;

      /// <summary>
      /// A plain string name is stored directly as the locator; the other branches store locator
      /// objects.
      /// </summary>
      private void
      SetNameString(String name)
      {
         Locator = name;
      }

      /// <summary>
      /// Each TRUST stereotype is appended, so duplicates are kept and order follows the statement.
      /// </summary>
      private void
      AddStatus(StereoType stype)
      =>
      ExplicitIntents.Add(stype);

      /// <summary>
      /// A CONFIGURATION name is wrapped so the locator is read from application settings rather
      /// than treated as an identity name.
      /// </summary>
      private void
      SetConfigurationLocator(String argument)
      => Locator = new AppSettingsParameterIdentifier()
      {
         Name = argument
      };

      /// <summary>
      /// CURRENT takes no argument, so this stores a new session owner locator in Locator.
      /// </summary>
      private void
      SetSessionOwnerArgument()
      =>
      Locator = new Locators.SessionOwnerIdentityLocator();
   }

   /// <summary>
   /// Has no grammar attribute, so every field, including the pairing action code, is set by code.
   /// </summary>
   public class IdentityPairingCommand
   : IdentityCommand
   {
      public IdentityPairingActionCode
      Action;

      public Object
      Actor;

      public Object
      Catalog;

      public Object
      Acceptor;

      public Object
      Inviter;

      public Object
      SessionKey;

      public Object
      AuthenticationData;

      public Object
      ServiceIdentity;

      public String
      ServiceName;

      public String
      DeviceCID;
   }

   /// <summary>
   /// Clauses repeat in any order, and a bare comma is accepted as its own clause, so elements may
   /// be separated by commas or not. Numbers pass through MakeLong and identifiers through
   /// Translate before WithElement adds them, whereas AS, ON and PERMISSION overwrite their fields.
   /// </summary>
   [SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Actor = $ .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            PERMISSION PermissionSpecifier . AccessControl = $ .
        |
            ICommandWithCredentialResult . WithElement($) .
        |
            MailRelaySettingsElement . WithElement($) .
        |
            number . WithElement(MakeLong($)) .
        |
            identifier-with-suffix . WithElement(Translate($)) .
        |
            IdentityInformationElement . WithElement($) .
        |
            PresenceElement . WithElement($) .
        |
            ','
        }
    ")]
   public class IdentityPublishCommand
   : IdentityCommand
   , ICommandWithResult
   {
      public Object
      Actor;

      public Object
      Catalog;

      public Object
      AccessControl;

      public List<Object>
      Elements = new List<Object>();

      /// <summary>
      /// Returns this so elements can be chained; elements keep the order they were parsed or
      /// added.
      /// </summary>
      public IdentityPublishCommand
      WithElement(Object argument)
      {
         Elements.Add(argument);

         return this;
      }
   }

   /// <summary>
   /// The grammar reads exactly one identity and one FOR condition, so parsing leaves Conditions
   /// with a single element.
   /// </summary>
   [SyntaxSpecification(@"
        IdentitySpecifier . SetArgument($) .
        FOR IdentityCondition . AddCondition($) .
    ")]
   public class IdentityQualifyCommand
   : IdentityCommand
   {
      public Object
      Argument;

      public IdentityCondition[]
      Conditions = new IdentityCondition[0];

      /// <summary>
      /// Keeps only the inner argument of the specifier, not the specifier object itself.
      /// </summary>
      private void
      SetArgument(IdentitySpecifier argument)
      =>
      Argument = argument.Argument;

      /// <summary>
      /// Each condition rebuilds the array, so conditions keep grammar order; this starts from an
      /// empty array, never null.
      /// </summary>
      private void
      AddCondition(IdentityCondition c)
      =>
      Conditions = Conditions.Concat(new[]{c}).ToArray();
   }

   /// <summary>
   /// The four properties are serialized as fields 1 to 4, and the constructors set only
   /// QualifiedName.
   /// </summary>
   [HtmlConverter("IdentityToHtmlConverter")]
   [HtmlDecorator("DefaultDecorationManager")]
   [SerializationSyntax((SyntaxIdentifier)(Int32)SecuritySyntax.IdentityReference)]
   public class IdentityReference : IIdentityReference
   {
      [SerializationSyntax(1)]
      public String
      QualifiedName
      {
         get;

         set;
      }

      [SerializationSyntax(2)]
      public String
      Realm
      {
         get;

         set;
      }

      [SerializationSyntax(3)]
      public Object
      Certificate
      {
         get;

         set;
      }

      [SerializationSyntax(4)]
      public String
      KeyID
      {
         get;

         set;
      }

      /// <summary>
      /// Each access builds a new reference, so callers can change the returned object without
      /// affecting other callers.
      /// </summary>
      public static IIdentityReference
      Anonymous =>
      new IdentityReference("anonymous");

      /// <summary>
      /// Each read constructs a new object, so two reads of Owner are not the same reference, and
      /// Equals is not overridden here to compare them by value.
      /// </summary>
      public static IIdentityReference
      Owner =>
      new IdentityReference("owner");

      public static IIdentityReference
      Public =>
      new IdentityReference("public");

      public
      IdentityReference()
      {
      }

      /// <summary>
      /// A null name is stored as given, and ToString then yields "IdentityReference()".
      /// </summary>
      public
      IdentityReference(String name)
      {
         QualifiedName = name;
      }

      /// <summary>
      /// Formats as "IdentityReference(name)" or, with a certificate, "IdentityReference(name,
      /// [TypeName])".
      /// </summary>
      public override String
      ToString()
      =>
      GetType().Name
      +
      "("
      +
      QualifiedName
      +
      (
         Certificate == null
         ?
         ""
         :
         ", [" + Certificate.GetType().Name + "]"
      )
      +
      ")";
   }

   /// <summary>
   /// References starts as an empty list, so GetRecords yields an empty sequence until references
   /// are added.
   /// </summary>
   public class IdentityReferenceCollection
   : RecordSource<IIdentityReference>
   {
      public List<IIdentityReference>
      References = new List<IIdentityReference>();

      public override IEnumerable<Object>
      GetRecords()
      {
         return References;
      }
   }

   /// <summary>
   /// Each label in the statement is passed to AddArgument in order, so labels a b give Arguments
   /// holding a then b.
   /// </summary>
   [SyntaxSpecification(@"
        {
            LabelSyntax . AddArgument($) .
        }
    ")]
   [PermissionRequirement(typeof(MinimalAccess))]
   public class IdentityReferenceCreateCommand
   :  IdentityCommand
   ,  ICommandWithIdentityResult
   ,  ICommandWithResult
   {
      /// <summary>
      /// Null until the first label is added; an empty statement leaves it null.
      /// </summary>
      public List<Object>
      Arguments;

      private void
      AddArgument(Object argument)
      {
         Arguments = Arguments ?? new List<Object>();

         Arguments.Add(argument);
      }

      public IdentityReferenceCreateCommand
      WithArgument(Object argument)
      {
         // A null argument is skipped, so chained calls may pass optional values; Arguments stays
         // null if nothing is ever added.
         if(argument != null)
         {
            AddArgument(argument);
         }

         return this;
      }
   }

   public class IdentityRegisterCommand
   : IdentityCommand
   {
      public Object
      Argument;

      public Object
      KeyStore;

      public Boolean
      NoWait;
   }

   /// <summary>
   /// The Trust helper rule appends stereotypes to Status. The name comes either from an expression
   /// or, after KEY, from a label. PREFIX, TRUST and ON may then repeat: PREFIX overwrites
   /// KeyPrefix, while each ON catalog is appended to Catalogs.
   /// </summary>
   [SyntaxSpecification(@"
        Trust = StereoType . AddStatus($) .
        ;

        (
            ExpressionSyntax . Name = $ .
        |
            KEY LabelSyntax . Name = $ .
        )
        {
            PREFIX general-string . KeyPrefix = $ .
        |
            TRUST Trust { ',' Trust }
        |
            ON CatalogSpecifier . AddCatalog($) .
        }
    ")]
   public class IdentityResolveCommand
   :  IdentityCommand
   ,  ICommandWithIdentityResult
   ,  ICommandWithResult
   ,  ICommandWithNoCapture
   {
      /// <summary>
      /// The grammar does not assign Actor, Scope or AcquirePrivate, so they keep their defaults
      /// unless code sets them.
      /// </summary>
      public Object
      Actor;

      public Object
      Name;

      public String
      KeyPrefix;

      public List<Object>
      Status = new List<Object>();

      public ResolutionScope
      Scope;

      public List<Object>
      Catalogs = new List<Object>();

      public Boolean
      AcquirePrivate;

      /// <summary>
      /// Each TRUST stereotype is appended in order, duplicates included.
      /// </summary>
      private void
      AddStatus(StereoType stype)
      =>
      Status.Add(stype);

      private void
      AddCatalog(Object argument)
      =>
      Catalogs.Add(argument);
   }

   /// <summary>
   /// AS sets Principal and replaces any earlier one, while every other label is appended to Items
   /// in order.
   /// </summary>
   [SyntaxSpecification(@"
        {   
            AS IdentitySpecifier . Principal = $ .
        |
            LabelSyntax . AddItem($) .
        }
    ")]
   public class IdentityRevokeCommand
   :  IdentityCommand
   {
      public Object
      Principal;

      public List<Object>
      Items = new List<Object>();

      private void
      AddItem(Object item)
      =>
      Items.Add(item);
   }

   public class IdentitySearchArgument
   {
      public String
      KeyIDOrQualifiedName;
   }

   [SyntaxSpecification(@"
        general-string . Argument = $ .
    ")]
   public class IdentitySelectCommand
   : IdentityCommand
    {
      public String
      Argument;
   }

   /// <summary>
   /// Has no members, so all data lives in the subclasses below.
   /// </summary>
   public abstract class IdentitySelector
   {
   }

   public class AnonymousIdentitySelector
   : IdentitySelector
   {
      public String
      Name;

      public String
      KeyIdentifier;
   }

   public class DomainIdentitySelector
   : IdentitySelector
   {
      /// <summary>
      /// The parameterless constructor leaves Domain null.
      /// </summary>
      public DomainSpecifier
      Domain;

      public
      DomainIdentitySelector()
      {
      }

      /// <summary>
      /// The string is stored as an Internet domain name without checking its form.
      /// </summary>
      public
      DomainIdentitySelector(String domain)
      {
         // Uses the parameterless InternetDomainSpecifier constructor and then assigns Name, so a
         // null domain is stored rather than rejected as the string constructor would reject it.
         Domain = new InternetDomainSpecifier();

         Domain.Name = domain;
      }
   }

   /// <summary>
   /// Holds a name within a domain, and the domain is itself a DomainIdentitySelector wrapping a
   /// DomainSpecifier.
   /// </summary>
   public abstract class HostedIdentitySelector
   : IdentitySelector
   {
      public DomainIdentitySelector
      Domain;

      public String
      Name;
   }

   public sealed class EmailIdentitySelector
   : HostedIdentitySelector
   {
      public EmailIdentitySelector()
      {
      }

      public EmailIdentitySelector(String email)
      {
         // Splits on every '@', so only the first two parts are used; an address without '@'
         // throws IndexOutOfRangeException at parts[1], and a null email throws
         // NullReferenceException.
         String[] parts = email.Split('@');

         // For a string of the form a@b, Name becomes a and the domain becomes b; for a@b@c, the c
         // part is dropped.
         Domain = new DomainIdentitySelector(parts[1]);

         Name = parts[0];
      }
   }

   public sealed class HostIdentitySelector
   : HostedIdentitySelector
   {
   }

   /// <summary>
   /// AS passes the identity specifier through Translate, while the service specifier is stored as
   /// parsed. Both clauses may repeat, and the last of each wins.
   /// </summary>
   [SyntaxSpecification(@"
        {
            AS IdentitySpecifier . Identity = Translate($) .
        |
            ServiceSpecifier . Service = $ .
        }
    ")]
   public class IdentityServiceInquiryCommand
   : IdentityCommand
   , ICommandWithResult
   {
      public Object
      Identity;

      public ServiceSpecifier
      Service;
   }

   [SyntaxSpecification(@"
        IdentitySpecifier . Identity = $ .
    ")]
   public class IdentitySetDefaultCommand
   : IdentityCommand
   {
      public Object
      Identity;
   }

   /// <summary>
   /// Exactly one form is accepted. Most forms put the parsed value or command result straight into
   /// Argument, strings after MakeString and numbers after MakeLong. CURRENT and KEY instead go
   /// through helpers that store a locator object.
   /// </summary>
   [SyntaxSpecification(@"
        (
            identifier-with-suffix . Argument = Translate($) .
        |
            number . Argument = MakeLong($) .
        |
            email . Argument = MakeString($) .
        |
            dotted-string . Argument = MakeString($) .
        |
            path-string . Argument = MakeString($) .
        |
            ICommandWithIdentityResult . Argument = $ .
        |
            '(' ICommandWithIdentityResult . Argument = $ . ')'
        |
            FROM ICommandWithIdentityResult . Argument = $ .
        |
            HandleSpecifier . Argument = $ .
        |
            CURRENT . SetSessionOwnerArgument() .
        |
            PUBLIC . Argument = MakeString($) .
        |
            KEY LabelSyntax . SetKeyIdentifier($) .
        )
    ")]
   public class IdentitySpecifier
   {
      public Object
      Argument;

      /// <summary>
      /// CURRENT resolves to the session owner rather than to a named identity.
      /// </summary>
      private void
      SetSessionOwnerArgument()
      => Argument = new Locators.SessionOwnerIdentityLocator();

      /// <summary>
      /// A KEY label is wrapped so lookup goes by key identifier instead of by name.
      /// </summary>
      private void
      SetKeyIdentifier(Object argument)
      => Argument = new Locators.KeyIdentifierIdentityLocator()
      {
         Name = argument
      };
   }
}

/*
 * Declares the domain command, condition, specifier and result types. Most commands carry a
 * SyntaxSpecification grammar whose actions either write parsed values into public fields or call
 * private helpers such as AddArgument and AddAction. The classes hold data only, and where a
 * grammar names an interface such as ICommandWithStorageResult, the value is the result of another
 * command. DomainSpecifier subclasses name a domain: AnyDomainSpecifier uses the wildcard name and
 * InternetDomainSpecifier a literal name. DomainStatusResult records are exposed through
 * DomainStatusResultCollection as a record source.
 */
namespace QUASADEX.Commands.Identity
{
   using QUASADEX.Attributes;
   using QUASADEX.Commands.Publication;
   using QUASADEX.Commands.Platform;
   using QUASADEX.Commands.Platform.Specifiers;
   using QUASADEX.Interfaces;
   using QUASADEX.Language.Abstract;
   using System;
   using System.Collections.Generic;
   using Common;

   /// <summary>
   /// The whole statement is one expression assigned to Domain, and unlike its siblings this class
   /// derives from InfrastructureCommand rather than DomainCommand.
   /// </summary>
   [SyntaxSpecification(@"
        ExpressionSyntax . Domain = $ .
    ")]
   public class DomainAcquireCommand
   :  InfrastructureCommand
   ,  ICommandWithResult
   {
      public Object
      Domain;
   }

   [ HelpGroup("General") ]
   public class DomainCommand : ICommandBase
   {
   }

   public abstract class DomainCondition
   : IConditionSyntax
   , IExpressionFactor
   {
   }

   [SyntaxSpecification]
   public class DomainListCommand
   : DomainCommand
   , ICommandWithResult
   {
   }

   public class DomainLookupCommand
   : DomainCommand
   {
      public Object
      Argument;
   }

   [SyntaxSpecification]
   public class DomainManagerGetCommand
   : DomainCommand
   {
   }

   /// <summary>
   /// Has no grammar attribute and no base command type, so its four fields are only ever set by
   /// code.
   /// </summary>
   public class DomainManifestCatalogSearchCommand
   {
      public Object
      Domain;

      public Object
      What;

      public Object
      Storage;

      public Object
      Trust;
   }

   public class DomainManifestChangedCommand
   {
      public Object
      DomainHandle;
   }

   /// <summary>
   /// The first rule makes Argument a PublicationSpecifier handed to AddArgument. The statement is
   /// a label for Name followed by at least one such argument, with further arguments separated by
   /// commas. For example, a label followed by two specifiers leaves Arguments with two entries.
   /// </summary>
   [SyntaxSpecification(@"

        Argument = PublicationSpecifier . AddArgument($) . ;

        LabelSyntax . Name = $ .
        Argument { ',' Argument }
    ")]
   public class DomainManifestLoadCommand
   : DomainCommand
   , ICommandWithResult
   {
      public Object
      Name;

      /// <summary>
      /// Initialized here so the grammar action can append without a null check.
      /// </summary>
      public List<Object>
      Arguments = new List<Object>();

      /// <summary>
      /// Arguments are appended in the order they appear after the comma-separated list.
      /// </summary>
      private void
      AddArgument(Object argument)
      =>
      Arguments.Add(argument);
   }

   /// <summary>
   /// Later clauses overwrite DesiredOutput, so when several output clauses are given only the last
   /// one holds.
   /// </summary>
   [SyntaxSpecification(@"
        LabelSyntax . Domain = $ .
        {
            WITH 
            (
                HANDLE . DesiredOutput = MakeString($) .
            |
                NO WAIT . NoWait = 1 .
            |
                general-string . DesiredOutput = MakeString($) .
            )
        |
            MANIFEST . DesiredOutput = MakeString($) .
        |
            TRUST . DesiredOutput = MakeString($) .
        |
            FROM ICommandWithStorageResult . Storage = $ .
        }
    ")]
   public class DomainManifestResolveCommand
   : DomainCommand
   , ICommandWithResult
   , ICommandWithPublicationResult
   , ICommandWithContentResult
   {
      public Object
      Domain;

      public Object
      Storage;

      public Object
      DesiredOutput;

      /// <summary>
      /// No clause in the grammar above assigns Requery, so it stays false unless code sets it.
      /// </summary>
      public Boolean
      Requery;

      /// <summary>
      /// The NO WAIT clause assigns 1 to this Boolean; without that clause it stays false.
      /// </summary>
      public Boolean
      NoWait;
   }

   /// <summary>
   /// The ON clause is optional. A dotted string is stored as text, while an identifier with suffix
   /// goes through Translate, so Domain may hold either kind of value. Without ON, Domain stays
   /// null.
   /// </summary>
   [SyntaxSpecification(@"
        ServiceSpecifier . Specifier = $ .
        [
            ON 
            (
                dotted-string . Domain = MakeString($) .
            |
                identifier-with-suffix . Domain = Translate($) .
            )
        ]
    ")]
   public class DomainServiceInquiryCommand
   : DomainCommand
   , ICommandWithResult
   {
      public Object
      Domain;

      public Object
      Specifier;
   }

   /// <summary>
   /// Name is serialized as field 1 for every subclass; the subclasses differ only by type and
   /// serialization id.
   /// </summary>
   public abstract class DomainSpecifier
   : Specifier
   {
      [SerializationSyntax(1)]
      public String
      Name;

      /// <summary>
      /// Formats as the concrete type name with the name, for example "AnyDomainSpecifier(*)".
      /// </summary>
      public override String
      ToString()
      =>
      GetType().Name + "(" + Name + ")";
   }

   /// <summary>
   /// Declares no constructor and sets no name, so Name stays null and ToString yields
   /// "DefaultDomainSpecifier()".
   /// </summary>
   public sealed class DefaultDomainSpecifier
   : DomainSpecifier
   {
   }

   [SerializationSyntax((SyntaxIdentifier)(Int32)InfrastructureSyntax.AnyDomainSpecifier)]
   public sealed class AnyDomainSpecifier
   : DomainSpecifier
   {
      public
      AnyDomainSpecifier()
      {
         // The name "*" marks this specifier as matching any domain.
         Name = "*";
      }
   }

   [SerializationSyntax((SyntaxIdentifier)(Int32)InfrastructureSyntax.InternetDomainSpecifier)]
   [HtmlConverter("PublicationRecordToHtmlConverter")]
   public class InternetDomainSpecifier
   : DomainSpecifier
   {
      /// <summary>
      /// Leaves Name null, in which case ToString yields "InternetDomainSpecifier()".
      /// </summary>
      public
      InternetDomainSpecifier()
      {
      }

      public
      InternetDomainSpecifier(String name)
      {
         // A null name throws here; the parameterless constructor leaves Name null.
         Name = name ?? throw new ArgumentNullException();
      }
   }

   /// <summary>
   /// The whole label is optional, so an empty statement leaves Domain null.
   /// </summary>
   [SyntaxSpecification(@"
        [
            LabelSyntax . Domain = $ . 
        ]
    ")]
   public class DomainStatusCommand
   : DomainCommand
   {
      public Object
      Domain;
   }

   [HtmlConverter("PublicationRecordToHtmlConverter")]
   public class DomainStatusResult
   {
      public Int64
      ID;

      public DomainSpecifier
      Specifier;

      public ObjectState
      State;

      public PublicationDescriptor
      Manifest;

      public Object
      Reason;

      public Object
      StorageLocator;

      public String
      Version;
   }

   public class DomainStatusResultCollection
   : RecordSource<DomainStatusResult>
   {
      public DomainStatusResult[] Items;

      public override IEnumerable<Object> GetRecords()
      {
         // Items is never initialized here; records are null until it is assigned.
         return Items;
      }
   }

   /// <summary>
   /// Clauses repeat in any order. A later ACQUIRER replaces an earlier one, while every dashed
   /// string goes to AddAction.
   /// </summary>
   [SyntaxSpecification(@"
        {
            ACQUIRER NetworkEndPointDescriptor . Acquirer = $ .
        |
            dashed-string . AddAction(MakeString($)) .
        }
    ")]
   public class DomainStrategyCommand
   : DomainCommand
   , ICommandWithResult
   {
      public Object
      Acquirer;

      public List<Object>
      Actions = new List<Object>();

      /// <summary>
      /// Dashed strings are appended in statement order; repeats are kept.
      /// </summary>
      private void AddAction(Object action)
      {
         Actions.Add(action);
      }
   }
}

/*
 * Declares the group command types, whose grammars fill public fields on the command while it is
 * parsed. GroupCreateCommand gathers members into a list created with the command. It also gathers
 * descriptions into an Elements list that is created lazily on first use, with each DESCRIPTION
 * wrapped in a DescriptionElement before it is stored. GroupStatusCommand takes a label argument
 * followed by any number of labels passed to WithAction, which returns the command so calls can be
 * chained.
 */
namespace QUASADEX.Commands.Identity
{
   using QUASADEX.Attributes;
   using QUASADEX.Commands.Platform;
   using QUASADEX.Commands.Publication;
   using QUASADEX.Commands.Publication.Elements;
   using QUASADEX.Interfaces;
   using QUASADEX.Language.Abstract;
   using System;
   using System.Collections.Generic;
   using Common;

   public abstract class GroupCommand
   : ICommandBase
   , ICommandWithIdentityResult
   , ICommandWithResult
   {
   }

   /// <summary>
   /// Member is a helper rule: an IdentitySpecifier handed to AddMember. Clauses repeat in any
   /// order. Single-valued clauses such as LABEL, MANIFEST, ON or AS overwrite their field when
   /// repeated, while the braces hold a comma list of one or more members, each of which is
   /// appended.
   /// </summary>
   [SyntaxSpecification(@"
        Member = IdentitySpecifier . AddMember($) .
        ;

        {
            LABEL LabelSyntax . Label = $ .
        |
            MANIFEST
            (
                NamespacePathSpecifier . Manifest = $ .
            |
                ContentSpecifier . Manifest = $ .
            |
                FROM ICommandWithResult . Manifest = $ .
            )
        |
            ANCHOR Anchor . Anchor = $ .
        |
            DESCRIPTION ContentSpecifier . AddDescription($) .
        |
            ON CatalogSpecifier . Catalog = $ .
        |
            PERMISSIONS PermissionSpecifier . Permissions = $ .
        |
            NEW . CreateIf = MakeLong(1) .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            ELEMENT IPublicationElement . AddPublicationElement($) .
        |
            '{'
                Member { ',' Member }
            '}'
        }
    ")]
   public class GroupCreateCommand
   :  GroupCommand
   ,  ICommandWithResult
   {
      public Object
      Label;

      public Object
      Manifest;

      public Object
      Catalog;

      public Object
      Anchor;

      public Object
      Permissions;

      public Object
      Actor;

      /// <summary>
      /// The grammar action AddPublicationElement is not declared in this class.
      /// </summary>
      public List<Object>
      Elements;

      public List<Object>
      Members = new List<Object>();

      private void
      AddMember(Object argument)
      {
         Members.Add(argument);
      }

      /// <summary>
      /// The NEW clause assigns the result of MakeLong(1) here; with no NEW clause the field stays
      /// null.
      /// </summary>
      public Object
      CreateIf;

      private void
      AddDescription(Object argument)
      {
         // A description is stored as a publication element, so descriptions and ELEMENT items
         // share one ordered list.
         AddElement
         (
              new DescriptionElement()
               {
                  Content = argument
               }
         );
      }

      private void
      AddElement(Object argument)
      {
         // Elements stays null until the first description or element, so a group without them
         // carries null.
         Elements = Elements ?? new List<Object>();
         Elements.Add(argument);
      }


   }

   /// <summary>
   /// The first label fills Argument and every later label goes through WithAction. So for labels a
   /// b c, Argument is a and Actions holds b then c.
   /// </summary>
   [SyntaxSpecification(@"
        LabelSyntax . Argument = $ .
        {
            LabelSyntax . WithAction($) .
        }
    ")]
   public class GroupStatusCommand
   :  GroupCommand
   ,  ICommandWithResult
   {
      public Object
      Argument;

      public List<Object>
      Actions = new List<Object>();

      public GroupStatusCommand
      WithAction(Object action)
      {
         // Guards against Actions being set to null from outside after construction.
         Actions = Actions ?? new List<Object>();

         Actions.Add(action);

         return this;
      }
   }
}

/*
 * Declares three command classes that hold only public fields and have no behavior: one is empty,
 * one carries Context, Sender, SubscriberName, Duration and ActivationCode, and one carries
 * Context and ActivationCode.
 */
namespace QUASADEX.Commands.Identity
{
   using QUASADEX.Attributes;
   using QUASADEX.Commands.Identity.Locators;
   using QUASADEX.Commands.Platform;
   using QUASADEX.Commands.Security;
   using QUASADEX.Interfaces;
   using QUASADEX.Language.Abstract;
   using Presentation;
   using System;
   using Common;
   using QUASADEX.Commands.Publication.Elements;

   public class ActivationManagerGetCommand
   {
      

   }

   public class ActivationSendCommand
   {
      public Object
      Context;

      public Object
      Sender;

      public String
      SubscriberName;

      /// <summary>
      /// Duration has no unit or range check here, so zero and negative values are stored as given.
      /// </summary>
      public Int32
      Duration;

      public String
      ActivationCode;
   }

   public class ActivationValidateCommand
   {
      public Object
      Context;

      public String
      ActivationCode;
   }
}

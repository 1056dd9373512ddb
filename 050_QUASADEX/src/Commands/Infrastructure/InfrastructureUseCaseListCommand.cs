namespace QUASADEX.Commands.Infrastructure
{
   using QUASADEX.Attributes;
   using QUASADEX.Agents;
   using QUASADEX.Commands.Platform;
   using QUASADEX.Commands.Publication;
   using QUASADEX.Commands.Publication.Compression.WebGzip;
   using QUASADEX.Commands.Publication.Content;
   using QUASADEX.Configuration;
   using QUASADEX.Connectivity;
   using QUASADEX.Exceptions;
   using QUASADEX.Interfaces;
   using QUASADEX.Language.Abstract;
   using QUASADEX.Presentation;
   using QUASADEX.Resources;
   using Commands.Platform.Specifiers;
   using Reflection;
   using Security;
   using StereoTypes;
   using Common;
   using Common.Data;
   using QUASADEX.Commands.Infrastructure.Results;
   using QUASADEX.Storage.Entities;

   /// <summary>
   /// The bare attribute gives no grammar text, so this command takes no arguments.
   /// </summary>
   [SyntaxSpecification]
   public class InfrastructureUseCaseListCommand
   : InfrastructureCommand
   {
   }
}

/*
 * Declares InfrastructureUseCaseListCommand, which adds no members to its InfrastructureCommand
 * base and is marked with SyntaxSpecification, so all of its data and behavior come from the base
 * class and attribute.
 */
namespace QUASADEX.Commands.Infrastructure
{
   using QUASADEX.Attributes;
   using QUASADEX.Commands.Platform;
   using QUASADEX.Commands.Publication;
   using QUASADEX.Configuration;
   using QUASADEX.Exceptions;
   using QUASADEX.Interfaces;
   using QUASADEX.Language.Abstract;
   using Commands.Platform.Specifiers;
   using Security;
   using StereoTypes;
   using Common;
   using Common.Data;
   using QUASADEX.Commands.Infrastructure.Results;

   [SyntaxSpecification]
   public class InfrastructureUseCaseListCommand
   : InfrastructureCommand
   {
   }
}

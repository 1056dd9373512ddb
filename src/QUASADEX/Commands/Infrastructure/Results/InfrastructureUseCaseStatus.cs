/*
 * Carries use case results, each with a template identifier, tag, description and group path, and
 * exposes a list of them as records through RecordSource. The UseCases list is not created in this
 * code, so it starts unassigned.
 */
namespace QUASADEX.Commands.Infrastructure.Results
{
   using System;
   using System.Collections.Generic;
   using QUASADEX.Interfaces;

   public class InfrastructureUseCaseCollection
   : RecordSource<InfrastructureUseCaseResult>
   {
      public List<InfrastructureUseCaseResult>
      UseCases;

      public override IEnumerable<Object>
      GetRecords()
      {
         // Returns the list as is, so a null UseCases yields null records.
         return UseCases;
      }
   }

   public class InfrastructureUseCaseResult
   {
      public String
      TemplateIdentifier;

      public String
      Tag;

      public String
      Description;

      public String[]
      GroupPath;
   }
}

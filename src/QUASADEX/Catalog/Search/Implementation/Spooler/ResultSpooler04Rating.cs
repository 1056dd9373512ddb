/*
 * Supplies a PublicationResultRatingAgency that is created on first use and then reused. It also
 * builds rating agents whose parameters carry the spooler's search keys as digests.
 */
using QUASADEX.Catalog.Search.Rating;
using QUASADEX.Interfaces;

using System;

namespace QUASADEX.Catalog.Search.Implementation.Spooler
{
  internal abstract class ResultSpooler04Rating : ResultSpooler03Search
  {
    readonly Lazy<IRatingAgency> _agency;
    protected override IRatingAgency RatingAgency => _agency.Value;

    protected ResultSpooler04Rating()
    {
      _agency = new Lazy<IRatingAgency>(CreateRatingAgency);
    }

    protected override IRatingAgency CreateRatingAgency() => new PublicationResultRatingAgency();
    protected override IRatingAgent CreateRatingAgent()
    {
      var parameters = new RatingAgentParameters
      {
        Digests = SearchKeys,
        TemplateSpecifier = "to-be-meaningfull"
      };

      // Every call asks the agency for a new agent; the results layer makes one for each read.
      return (RatingAgency.CreateAgent(parameters));
    }
  }
}

/*
 * Rating agency that gives each request a new SearchResultRatingAgent built from this agency and
 * the request's parameters.
 */
namespace QUASADEX.Catalog.Search.Rating
{
    using QUASADEX.Commands.Catalog;
    using QUASADEX.Interfaces;

    class PublicationResultRatingAgency : IRatingAgency
    {
        #region IRatingAgency Members

        public IRatingAgent CreateAgent(RatingAgentParameters parameters)
        {
            return new SearchResultRatingAgent(this, parameters);
        }

        #endregion
    }
}

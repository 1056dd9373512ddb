/*
 * Refers to another publication by identifier and relation, with an optional icon and repository
 * location.
 */
namespace DORLERIA.Publications.Data
{
    public class PublicationReference
    {
        public PublicationReference()
        {

        }

        /// <summary>
        /// Sets only the identifier and relation; the other fields stay null.
        /// </summary>
        public PublicationReference(string uri, string relation)
        {
            this.PublicationIdentifier = uri;
            this.Relation = relation;
        }

        public string IconRID;
        public string PublicationIdentifier;
        public string Relation;
        public string RepositoryLocation;
    }
}

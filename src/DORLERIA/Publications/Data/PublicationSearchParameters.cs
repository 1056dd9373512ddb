/*
 * Query for IPublicationManager.Search; it carries only a publication identifier.
 */
namespace DORLERIA.Publications.Data
{
    public class PublicationSearchParameters
    {
        public string PublicationIdentifier;
    }
}

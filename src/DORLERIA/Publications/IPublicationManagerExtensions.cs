/*
 * Search by identifier alone. It wraps the id in PublicationSearchParameters and returns the first
 * status record, or null when there is none. A null result or a null Records list throws.
 */
using DORLERIA.Publications.Data;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Publications
{
    public static class IPublicationManagerExtensions
    {
        public static async Task<PublicationStatusRecord> Search(this IPublicationManager pubman, string pubid)
        {
            var q = new PublicationSearchParameters { PublicationIdentifier = pubid };
            var r = await pubman.Search(q);
            var result = r.Records.FirstOrDefault();
            return result;
        }
    }
}

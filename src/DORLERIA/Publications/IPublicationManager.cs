/*
 * Contract for reporting an event against a publication identifier, searching publication status,
 * and saving.
 */
using DORLERIA.Publications.Data;
using System.Threading.Tasks;

namespace DORLERIA.Publications
{
    public interface IPublicationManager
    {
        Task Report(string pubid, PublicationEventKind eventid, PublicationReportParameters p = null);
        Task<PublicationStatusResult> Search(PublicationSearchParameters q);        
        Task Save();
    }
}

/*
 * Service contract at a Location. Write takes PublicationWriteParameters and returns a
 * PublicationResult. Read returns an IPublicationEnumerator that pages records through ReadNext.
 * ValidateSignature checks one signature through an ICertificateResolver.
 */
using DORLERIA.Publications.Data;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using System.Threading.Tasks;

namespace DORLERIA.Publications
{
    public interface IPublicationService
    {
        string Location { get; }

        Task<PublicationResult> Write(PublicationWriteParameters argument, object attachmentsigner = null);

        IPublicationEnumerator Read(PublicationReadParameters arguments, ICertificateResolver resolver = null);

        Task<bool> ValidateSignature(PublicationSignature signature, ICertificateResolver resolver);
    }
}

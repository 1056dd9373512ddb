using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Publication
{
    /// <summary>
    /// Represents an information regarding the publication record that provides runtime context.
    /// For example, it can show information of how the record was selected
    /// </summary>
    /// <remarks>
    /// Annotation is created by client classes like roots and not saved with the publication record
    /// itselfs. 
    /// </remarks>
    public abstract class PublicationRecordAnnotation : IPublicationRecordAnnotation
    {
        protected PublicationRecordAnnotation()
        {
        }
    }
}

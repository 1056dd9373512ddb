using System.Collections.Generic;

using QUASADEX.StereoTypes;

namespace QUASADEX.Interfaces.Conversation
{
    /// <summary>
    /// An element of a conversation publication.
    /// </summary>
    public interface IConversationElement
    {
        string Title { get; }

        ObjectState ElementState { get; }

        /// <summary>
        /// The publication kinds of the element; a primary kind makes it an invitation.
        /// </summary>
        IEnumerable<PublicationKind> Kinds { get; }
    }
}

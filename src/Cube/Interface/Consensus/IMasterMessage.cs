using Cube.Interface.Network;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// IMasterMessage
    ///
    /// <summary>
    /// Provides methods and properties that relate to messages
    /// that are transferred between master nodes.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IMasterMessage : IMasterListResult, ISearchResult, ISearchMessage, IMessage, IAnnotationContainer {
        /// <summary>
        /// Other addresses to which the same master message was sent.
        /// </summary>
        Address[] OtherRecipients { get; }
    }
}

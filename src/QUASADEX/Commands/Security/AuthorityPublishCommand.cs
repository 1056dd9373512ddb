using System.Collections.Generic;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Identity;

using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents the command to publish locally stored or to create a new authority certificate 
    /// and to expose a transfer interface for it.
    /// </summary>
    [SyntaxSpecification(@"
        EndPoint = 
        (
            NetworkEndPointDescriptor . AddEndPoint($) .
        |
            asset . AddEndPoint(Translate($)) .
        )
        ;

        asset . Authority = Translate($) .
        [ 
            TO 
            (
                StorageLocator . Storage = $ .
            |
                asset . Storage = Translate($) .
            )
        ]
        [
            VIA         
            (
                EndPoint
            |
            '['
                EndPoint { ',' EndPoint }
            ']'
            )
        ]
    ")]
    public class AuthorityPublishCommand : SecurityCommand
    {
        /// <summary>
        /// Certificate of the authority to expose, or a name of an owned authority certificate
        /// </summary>
        public object Authority;

        /// <summary>
        /// Target storage for locally defined authority
        /// </summary>
        public object Storage;

        /// <summary>
        /// List of network end points to use for exposing the authority
        /// </summary>
        public List<object> EndPoints = new List<object>();

        /// <summary>
        /// Adds an endpoint used by the authority
        /// </summary>
        /// <param name="ep">End point descriptor</param>
        public void AddEndPoint(object ep)
        {
            // End points keep their order of appearance, and a name is stored in the translated
            // form given by the parser.
            EndPoints.Add(ep);
        }

    }
}

/*
 * Holds what GetChannelURI reads: the security context's user name, plus an optional anchor kind
 * and queue identifier.
 */
using Security.Context;
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public class ChannelParameters
    {
        public ISecurityContext Security;

        public List<IRepositoryLocator> Repositories;

        /// <summary>
        /// Optional specified parameters
        /// </summary>
        public string AnchorKind;

        public string QueueIdentifier;
    }
}

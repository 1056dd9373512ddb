/*
 * A command message that lists network endpoint descriptors. The list is created with each
 * instance, so callers can add to it without a null check.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Routing
	{
    public class RouterAnnounceMessage : CommandMessage
        {
        #region Public Fields

        public List<NetworkEndPointDescriptor> Endpoints = new List<NetworkEndPointDescriptor>();

        #endregion Public Fields

        #region Public Constructors

        public RouterAnnounceMessage()
            {
            }

        #endregion Public Constructors
        }
    }

/*
 * Plain data object describing a message channel. ChannelManager reads its OwnerName,
 * QueueIdentifier and Repositories.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public class MessageChannelBinding
    {



        public byte[] AnchorKey;

        public string OwnerName;

        public string AnchorKind;

        public string QueueIdentifier;

        public DateTime LastAttachment;

        /// <summary>
        /// May be null; ChannelManager then leaves the parameters' repositories unset.
        /// </summary>
        public List<string> Repositories;

        public MessageChannelBinding()
        {

        }
    }
}

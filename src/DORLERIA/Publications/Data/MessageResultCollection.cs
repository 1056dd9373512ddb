/*
 * Plain result types for message queries. MessageResult gathers one message's keys, identifiers,
 * times, disposition, signature status and origin. MessageResultCollection holds a list of these
 * alongside a separate total count.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    public class MessageResult
    {

        public byte[] ContentKey;

        public string ConversationRoot;

        public string CollectionURI;

        public string CollectionTemplate;

        public MessageDisposition Disposition;

        public string ForwardedFrom;

        public string InResponseTo;

        public DateTime LastModified;

        public byte[] PublicationKey;

        public string PublicationIdentifier;

        public DateTime PublicationTime;

        public string Recipient;

        public string SignerUserName;

        public SignatureDisposition SignatureDisposition;

        public string DisplayName;

        public string Description;

        public string MessageIntent;

        public PublicationRecord Record;

        public MessageOrigin Origin;

    }

    public class MessageResultCollection
    {

        public List<MessageResult> Messages;

        public int TotalCount;

    }
}

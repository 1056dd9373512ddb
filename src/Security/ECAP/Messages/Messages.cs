/*
 * Message types of the ECAP exchange. Each subclass is tagged with its protocol identifier for BER
 * serialization and carries its content in the inherited Elements list. The server code reads
 * Commitment, Request and Response, and produces Challenge, Status and Ticket.
 */
using System;
using System.Collections.Generic;
using Security.Serialization;
using Serialization;

namespace Security.ECAP.Messages {
    public abstract class Message {
        /// <summary>
        /// Serialized as field 1. It is initialized at construction, so a new message can be filled
        /// with Add or AddRange right away.
        /// </summary>
        [BERSerialization(1)]
        public List<Object> Elements=new List<object>();
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Commitment)]
    public class Commitment:Message {
        public Commitment() {
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Challenge)]
    public class Challenge:Message {
        public Challenge() {
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Response)]
    public class Response:Message {
        public Response() {
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Ticket)]
    public class Ticket:Message {
        public Ticket() {
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Request)]
    public class Request:Message {
        public Request() {
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Status)]
    public class Status:Message {
        public Status() {
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Publish)]
    public class Publish:Message {
        public Publish() {
        }
    }

    [BERProtocolSerialization(SecuritySerializationIdentifier.Error)]
    public class Error:Message {
        public Error() {
        }
    }
}

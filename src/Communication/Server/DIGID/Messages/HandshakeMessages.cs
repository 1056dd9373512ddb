/*
 * Plain data shapes for a handshake exchange. HandshakeRequest carries op, code, state, hsurl,
 * service and raw data, plus the wanttoken and wantsepl flags. HandshakeResponse answers with
 * success, op, state, data, message, token and refreshtoken, infourl, userid and ttl, and gives
 * endpoints both as a string list and as a sepl list of HandshakeServiceBinding, each of which
 * ties a service to an endpoint and a token.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Runtime.ConstrainedExecution;
using System.Xml.Serialization;
using QUASADEX;
using QUASADEX.Interfaces;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Common;
using Communication.Server.DIGID.Diagnostics;

namespace Communication.Server.DIGID.Messages
{
    public class HandshakeServiceBinding
    {
        public string service;
        public string endpoint;
        public string token;

        public HandshakeServiceBinding()
        {
        }
    }

    public class HandshakeRequest
    {
        public string op;
        public string code;
        public string state;
        public string hsurl;
        public string service;
        public byte[] data;
        public bool wanttoken;
        public bool wantsepl;
        public HandshakeRequest()
        {
        }
    }

    public class HandshakeResponse
    {
        public bool success;
        public string op;
        public string state;
        public byte[] data;
        public string message;
        public string token;
        public string refreshtoken;
        public string infourl;
        public string userid;
        public int ttl;
        public System.Collections.Generic.List<string> serviceendpoints;
        public System.Collections.Generic.List<HandshakeServiceBinding> sepl;
    }
}

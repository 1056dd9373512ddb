/*
 * Two header records for control exchanges: the requested Action and, in the reply, an error
 * message and content type.
 */
using System;
using System.Net.Http;
using BRIVOTEC.Network;
using DRATAVEL.Data;
using BRIVOTEC.Consensus.Exceptions;

namespace BRIVOTEC.Consensus.Data
{
    public class ControlRequestHeader
    {
        public string Action;
    }

    public class ControlResponseHeader
    {
        public string ErrorMessage;
        public string ContentType;
    }
}

/*
 * Pairs an access token with the name of the service it belongs to.
 */
using System;

namespace Communication.Server.DIGID.Commands
{
    public class ServiceCredentialContainer
    {
        public String AccessToken;
        public String ServiceName;
    }
}

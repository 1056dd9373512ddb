/*
 * Carries the state of one authentication session in public, mostly nullable fields that callers
 * set directly, and can copy itself.
 */
using Common;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.Principals;
using Security.Serialization;


namespace Security.Authentication
{
    public class AuthenticationSessionInfo
    {
        public bool IsAuthenticated;
        public byte[]? AuthenticationIdentification;
        public object? AuthenticationSession;
        public byte[]? ChannelIdentification;
        public object? LocalIdentity;
        public object? RemoteIdentity;
        public IAuthenticationContext2? Context;
        public object? Protection;

        public AuthenticationSessionInfo()
        {
        }

        public AuthenticationSessionInfo Clone()
        {
            // MemberwiseClone is shallow: the copy shares the byte arrays and objects with the
            // original, so changing an array's contents affects both.
            return (AuthenticationSessionInfo)this.MemberwiseClone();
        }
    }





}

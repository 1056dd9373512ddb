/*
 * Declares a media-type constant and two field-only classes for a host verification request and
 * its response; both carry a ClientNonce.
 */
using System;

namespace Security.P4989
{
    public static class P4989HostVerificationSettings
    {
        /// <summary>
        /// As a const, this string is compiled into referencing assemblies, so changing it needs
        /// those rebuilt.
        /// </summary>
        public const string ApplicationContentType = "application/vnd.altatro.hvp";
    }

    public class HostVerificationRequest
    {
        public string Action;

        public string ClientNonce;
        
        public string ServiceURL;
    }

    public class HostVerificationResponse
    {
        public string AccessToken;

        public string ClientNonce;

        public string NameRequested;

        public string VerificationCode;

        public string VerificationFileName;

        public int Disposition;

        public string ErrorMessage;
    }
}

namespace Communication.Interfaces
{
    using System;

    /// <summary>
    /// Defines the serializable authentication information provided by a token.
    /// </summary>
    public class SessionAuthenticationData : IWebSessionSerializable, IWebSessionAuthenticationData, IWebSessionPrincipalItem
    {
        /// <summary>
        /// This may hold a local, non-serializable object; CloneForNetwork clears it.
        /// </summary>
        public object Origin;

        public string Format;
        
        /// <summary>
        /// returns the login method and if appliccuable the domain (Kerberos) or authority (LDAP -> root DN of tree)
        /// </summary>
        public string Realm;

        /// <summary>
        /// the qualified name of the user - often this is just the username with no suffix (mailbox name equivalent)
        /// </summary>
        public string UPN;

        /// <summary>
        /// the keyid of the key id (CID) that was used for authentication
        /// </summary>
        public string KeyID;

        // an ASN encoded X509 certificate that can be used to verify the UPN above....
        public byte[] Certificate;

        /// <summary>
        /// The fields are public so the serializer can reach them; the interface reads them through
        /// explicit implementations.
        /// </summary>
        public string HostURI;

        
        public string Delegate;

        public string UniqueIdentifier;

        public string DeviceCID;
        
        public string ServiceName;

        /// <summary>
        /// These are explicit implementations, so the interface sees the same values as the public
        /// fields.
        /// </summary>
        object IWebSessionAuthenticationData.Origin => this.Origin;

        string IWebSessionAuthenticationData.Format => this.Format;

        string IWebSessionAuthenticationData.Realm => this.Realm;

        string IWebSessionAuthenticationData.UPN => this.UPN;

        string IWebSessionAuthenticationData.KeyID => this.KeyID;

        byte[] IWebSessionAuthenticationData.Certificate => this.Certificate;

        string IWebSessionAuthenticationData.HostURI => this.HostURI;

        string IWebSessionAuthenticationData.Delegate => this.Delegate;

        string IWebSessionAuthenticationData.UniqueIdentifier => this.UniqueIdentifier;

        string IWebSessionAuthenticationData.DeviceCID => this.DeviceCID;

        string IWebSessionAuthenticationData.ServiceName => this.ServiceName;

        public SessionAuthenticationData ()
        {
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the Certificate array with this
        /// instance; only Origin is cleared, so local context never leaves the process.
        /// </summary>
        public SessionAuthenticationData CloneForNetwork ()
        {
            var cln = (SessionAuthenticationData)this.MemberwiseClone();
            cln.Origin = null;
            return cln;
        }

        public override string ToString()
        {
            // Only the UPN is shown, so certificate and key data stay out of logs.
            return "SAD(" + this.UPN + ")";
        }
    }
}

/*
 * Decides whether a repository owner name fits a host name and, when the owner name carries a key
 * identifier, whether that owner is trusted. Trust is settled once per owner name. The first check
 * creates a cached TrustStatus whose lazy values ask InquireCallback for a security context by key
 * identifier. That context is accepted only when its user name equals the full owner name. The
 * cached result, true or false, is reused by later calls for that name, even if it was computed
 * before InquireCallback was set.
 */
using System;
using System.Collections.Generic;
using Common;
using Security.Context;

namespace DRATAVEL.Security
{
    public static class RepositoryNameValidator
    {
        public delegate ISecurityContext InquireOwnerCertificate( string ownername );

        public static InquireOwnerCertificate InquireCallback { get; set; }


        public static bool MatchRepositoryOwnerName( string hostname, string ownername )
        {
            string[] username;
            bool result;

            string keyid = null;
            
            // For example, "hostA/K1" matches host "hostA" in any case and then checks trust for
            // the whole name "hostA/K1" with key identifier "K1"; an owner name without '/' only
            // needs the host match.
            username = ownername.Split( '/' );

            // Compares the host with the first segment, ignoring case under the invariant culture.
            result = StringComparer.InvariantCultureIgnoreCase.Equals( hostname, username[ 0 ] );

            if( result && 1 < username.Length )
            {
                keyid = username[ 1 ];
                result = IsTrustedOwner( ownername, keyid );
            }

            return result;
        }


        /// <summary>
        /// Grows by one entry per distinct owner name; no code here removes entries, including
        /// those for untrusted owners.
        /// </summary>
        private static readonly Dictionary<string, TrustStatus> _ownertrust = new Dictionary< string, TrustStatus >();


        public static bool IsTrustedOwner( string ownername, string keyid  )
        {
            TrustStatus value;
            bool result;

            // The lock covers only lookup and insertion. The lazy evaluation below runs outside
            // it, and Lazy's default thread-safe mode limits concurrent callers to one evaluation.
            lock( _ownertrust )
            {
                // Keyed by owner name only, so a later call with the same name but another keyid
                // reuses the first status and its key identifier.
                if( !_ownertrust.TryGetValue( ownername, out value ) )
                {
                    value = new TrustStatus( ownername, keyid );
                    _ownertrust.Add( ownername, value );
                }
            }

            result = value.IsOwnerTrusted;

            return result;
        }


        static ISecurityContext InquireOwner( string ownername, string keyid )
        {
            ISecurityContext result = null;

            if( null != InquireCallback )
            {
                // The callback receives the key identifier, not the owner name.
                result = InquireCallback( keyid );

                if( null == result )
                {
                    Log.Warning( "R5258-13: user " + ownername.Quote() + " lookup unsuccessful." );
                }
                else if( result.UserName != ownername )
                {
                    Log.Warning( "R5258-13: user " + ownername.Quote() + " name mismatch, found " + result.UserName.Quote() + "." );
                    result = null;
                }
            }
            else
            {
                Log.Warning( "R5258-13: repository [InquireCallback] was not specified." );
            }

            return result;
        }


        private class TrustStatus 
        {
            public string Name { get; }
            public string KeyIdentifier { get; }

            private readonly Lazy<bool> _istrusted;
            public bool IsOwnerTrusted => _istrusted.Value;


            private readonly Lazy<ISecurityContext> _security;
            public ISecurityContext Security => _security.Value;


            public TrustStatus( string name, string keyid )
            {
                Name = name;
                KeyIdentifier = keyid;

                // Deferred so that no callback runs until IsOwnerTrusted is first read.
                _security = new Lazy<ISecurityContext>( () => InquireOwner( Name, KeyIdentifier ) );
                _istrusted = new Lazy<bool>( ValidateIsTrusted );
            }

            /// <summary>
            /// Trusted exactly when InquireOwner returned a context; because the Lazy caches false,
            /// a refusal is logged once per owner.
            /// </summary>
            bool ValidateIsTrusted()
            {
                var result = false;

                if( null != Security )
                {
                    result = true;
                }
                
                if( result )
                {
                }
                else
                {
                    Log.Warning( "R5258-13: repository owner " + Name.Quote() + " is NOT trusted." );
                }

                return result;
            }
        }
    }
}

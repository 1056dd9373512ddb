/*
 * Issues and caches pairing handles for OpenID identity pairing sessions. AcquirePairingHandle
 * resolves a session identifier through PairingLocationResolver and overrides the inviter's
 * redirect and cancel addresses from request parameters or the referrer, but only when they share
 * the inviter's host. It then reuses or creates a PairingHandle, keyed by the inviter's
 * identifier, and applies the resolver data to it. Trace output is produced only while class
 * tracing is enabled for this type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Language;
using QUASADEX.Language.Syntax;
using QUASADEX.Extensions;
using QUASADEX.StereoTypes;

using Communication.Diagnostics;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Exceptions;

namespace Communication.Server.DIGID
{
    ///<summary>OpenID identity pairing manager.</summary>
    internal class OpenIdentityPairingManager:
        ManagerObject
    {
        /// <summary>
        /// Keyed by the inviter identifier that the resolver returns, not by the session identifier
        /// passed in. Entries persist for the manager's lifetime unless a reset request replaces
        /// them.
        /// </summary>
        private readonly Dictionary<string, PairingHandle> _pairinghandles;

        ///<summary>New instance.</summary>
        public OpenIdentityPairingManager(IExecutionTarget et)
            : base(et)
        {
            _pairinghandles = new Dictionary<string, PairingHandle>();
        }

        /// <summary>
        /// Checked on each call, so enabling class tracing takes effect without recreating the
        /// manager.
        /// </summary>
        protected virtual bool ShowVerbose => ClassTrace.IsTraceEnabled(typeof(OpenIdentityPairingManager));

        /// <summary>
        /// Used as the padded header prefix in Trace output.
        /// </summary>
        public override string ToString() => "OpenIDPairing(" + DigestFormatter.To7String(((BinaryIdentifier)Target.TargetIdentifier).Data) + ")";

        protected void Trace(bool condition, string message, params object[] data)
        {
            // The log entry is only built when the condition holds, so disabled tracing costs
            // little.
            if (condition)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        ///<summary>Obtain stereo-type information.</summary>
        public override StereoType GetKind()
        {
            return new OpenIdentityPairingManagerStereoType();
        }

        ///<summary>Acquire identification context handle for specified pairing session.</summary>
        public IOpenIdentityPairingHandle AcquirePairingHandle(string sid, bool reset, Uri referrer, NameValueCollection parameters)
        {
            bool reusing = false;

            // Whitespace-only and empty identifiers are rejected along with null.
            if (string.IsNullOrWhiteSpace(sid))
                throw new ArgumentNullException();
            if (referrer == null)
                throw new ArgumentNullException();

            // Locate profile data definitions accordingly to invitation identifier.

            var resolver = new PairingLocationResolver(Target).QueryIdentifierPairingInfo(sid);
            var inviter = resolver.Inviter;

            string val;
            if ((val = parameters["redirect_uri"]) != null)
                inviter.RedirectURL = ValidateInviterAddress(val, inviter.RedirectURL);
            else
                inviter.RedirectURL = ValidateInviterAddress(referrer.ToString(), inviter.RedirectURL);

            if ((val = parameters["cancel_uri"]) != null)
                inviter.CancelURL = ValidateInviterAddress(val, inviter.CancelURL);
            else
                inviter.CancelURL = ValidateInviterAddress(referrer.ToString(), inviter.CancelURL);

            // Different session identifiers that resolve to the same inviter therefore share one
            // handle.
            sid = inviter.Identifier;

            // Locate existing or create new pairing handle instance.

            if (reset && _pairinghandles.ContainsKey(sid))
                _pairinghandles.Remove(sid);

            // On reuse, device_cid and service from this request are ignored; only a newly created
            // handle receives them.
            if (!_pairinghandles.TryGetValue(sid, out var pairing))
            {
                pairing = new PairingHandle(this);
                if ((val = parameters["device_cid"]) != null)
                    pairing.DeviceCID = val;
                if ((val = parameters["service"]) != null)
                    pairing.ServiceName = val;
                _pairinghandles.Add(sid, pairing);
            }
            else
                reusing = true;

            // Apply resolver data.

            pairing.OriginalURI = referrer.ToString();
            // Applied on every call, so a reused handle gets the current referrer and resolver
            // data.
            pairing.ServiceApplyResolver(resolver);

            // Return result.

            Trace(ShowVerbose, "M4665-09: pairing [" + pairing + "] handle" + (reusing ? " reusing" : " created") + ":",
                parameters.ToDebugString(),
                new { pairing.ServiceName, pairing.DeviceCID, pairing.Inviter, pairing.Acceptor }.ToDebugString()
                );
            return pairing;
        }

        ///<summary>The address if it lies on the inviter's own host, else the inviter's own address.</summary>
        private static string ValidateInviterAddress(string address, string own)
        {
            // Both strings must parse as absolute URIs, otherwise own is returned unchanged. Only
            // the host is compared, so scheme, port and path may differ.
            return Uri.TryCreate(address, UriKind.Absolute, out var uri) && Uri.TryCreate(own, UriKind.Absolute, out var site) && uri.Host == site.Host ? address : own;
        }
    }
}

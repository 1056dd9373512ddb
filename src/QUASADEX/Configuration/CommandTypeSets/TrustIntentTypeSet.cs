/*
 * Lists 23 intent and trust stereotype types as a flat type set. They are Intent, DomainIntent
 * (which IntentComparer matches by domain name), the Trust namespace stereotypes and
 * DomainManifestStereoType. Unlike WorkspaceCommandTypeSet, it holds no iterator: the list lives
 * in one static array.
 */
namespace QUASADEX.Configuration.CommandTypeSets {
    using System;
    using Common;
    using QUASADEX.Commands;
    using QUASADEX.StereoTypes;

    public class TrustIntentTypeSet: ITypeSet {
        /// <summary>
        /// Reads the static field, whose initializer has run before first access, so GetTypes never
        /// returns null.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Type> GetTypes() => _types;
        /// <summary>
        /// Created once per type initialization and returned as is, so every caller sees the same
        /// order, with DomainManifestStereoType placed among the Trust namespace types.
        /// </summary>
        private static readonly Type[] _types = new Type[] {
            typeof(Intent),
            typeof(DomainIntent),
            typeof(QUASADEX.StereoTypes.Trust.NavigateIntent),
            typeof(QUASADEX.StereoTypes.Trust.PresentationPackageIntent),
            typeof(QUASADEX.StereoTypes.Trust.IsNameOf),
            typeof(QUASADEX.StereoTypes.Trust.IsOperatorOf),
            typeof(QUASADEX.StereoTypes.Trust.Freshness),
            typeof(QUASADEX.StereoTypes.Trust.FullKeyTrust),
            typeof(QUASADEX.StereoTypes.Trust.TrustListSigner),
            typeof(DomainManifestStereoType),
            typeof(QUASADEX.StereoTypes.Trust.DomainAuthority),
            typeof(QUASADEX.StereoTypes.Trust.CertificateUsage),
            typeof(QUASADEX.StereoTypes.Trust.AcceptPrincipal),
            typeof(QUASADEX.StereoTypes.Trust.Persona),
            typeof(QUASADEX.StereoTypes.Trust.Device),
            typeof(QUASADEX.StereoTypes.Trust.MailSubmitIntent),
            typeof(QUASADEX.StereoTypes.Trust.GeneralImpersonation),
            typeof(QUASADEX.StereoTypes.Trust.GeneralDelegation),
            typeof(QUASADEX.StereoTypes.Trust.PackagePublishing),
            typeof(QUASADEX.StereoTypes.Trust.ContingentManifestSigning),
            typeof(QUASADEX.StereoTypes.Trust.ZoneManifestSigning),
            typeof(QUASADEX.StereoTypes.Trust.SessionManifestSigner),
            typeof(QUASADEX.StereoTypes.Trust.AccountingSchemeMembershipSigner),
        };
    }
}

using QUASADEX.Commands.Security;
using QUASADEX.Configuration;
using QUASADEX.Security;
using QUASADEX.StereoTypes;
using Common;
using Communication.Server.DIGID.CA;
using Communication.Server.DIGID.Conversion;
using Communication.Server.DIGID.OCSP;
using System;

namespace Communication.Server.DIGID
{
    /// <summary>
    /// Provides the set of types describing the
    /// QUASADEX integration for the DigitalIdentity component.
    /// </summary>
    internal class DIGIDComponentTypeSet
    {
        /// <summary>
        /// The types that make up the QUASADEX integration of this component. A new driver, converter or
        /// handler is only picked up if it is listed here.
        /// </summary>
        private static readonly Type[] _types = new[]
        {
            typeof(DigitalIdentityHostingDriver),
            typeof(DigitalIdentityController),
            typeof(DigitalIdentityPasswordManager),
            typeof(CurvePointConverter),
            typeof(AcceptorCryptogramFormatter),
            typeof(Communication.Server.DIGID.Preferences.DigitalIdentityServicesSchema),

            typeof(P4653ServiceCredentialStore),
            typeof(P4653ScmHandler),
            typeof(P4671CertificateAuthority),
            typeof(P4671CaHandler),
            typeof(OcspHandler),
            typeof(P4671CrlHandler),
            typeof(P4671CaIssuersHandler),
        };
    }
}

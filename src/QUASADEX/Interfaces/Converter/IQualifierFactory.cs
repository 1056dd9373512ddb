/*
 * Declares factory methods that build IQualifier keywords for domains, SMTP inboxes, workspace
 * instances, pairing sessions, key freshness, voucher schemes, compendia, settings, announcements,
 * principal certificates, domain services, credentials and contingent manifests. Two members
 * return strings instead: CreatePairingAttributeKey and CreatePackageIdentifier.
 */
using System;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security;

using DORLERIA;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IQualifierFactory
    {
        IQualifier CreateDomainManifestKeyword(String domain, string kind = null);

        IQualifier CreateSmtpRecipientInboxKeyword(String email);

        IQualifier CreateWorkspaceInstanceKeyword(byte[] anchor, string upn, string uri);

        IQualifier CreatePairingSessionKey(byte[] commitment);

        IQualifier CreateKeyFreshnessKeyword(String keyid);

        String CreatePairingAttributeKey(String ename);

        IQualifier CreateVoucherSchemeKeyword(String schemeuri, String v);

        IQualifier CreateCompendiumKeyword(string argument);
       
        IQualifier CreateSettingsKeyword(String upn, string suffix = null);

        IQualifier CreateAnnouncementKeyword(IPrincipalHandle subject, string suffix = null);

        /// <summary>
        /// params lets callers pass any number of names, including none.
        /// </summary>
        IQualifier CreatePrincipalCertificateKeyword(params string[] names);
        IQualifier CreateDomainServiceKeyword(String domain, String service);

        /// <summary>
        /// service is typed object, and instanceuri defaults to null so it may be omitted.
        /// </summary>
        IQualifier CreateCredentialKeyword(string upn, object service, string instanceuri = null);

        string CreatePackageIdentifier(string domain, string application, string branch);

        IQualifier CreateContingentManifestKeyword(string contingent);
    }
}

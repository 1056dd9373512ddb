/*
 * Lists the key-store command, driver, certificate and key information types as a fifteen-entry
 * ITypeSet, along with a domain access permission type and a manager intent type.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.StereoTypes.Trust;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class KeyStoreCommandTypeSet : ITypeSet
    {
        /// <summary>
        /// An iterator with no stored array behind it: the fifteen types are yielded again, in this
        /// order, each time the result is enumerated.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(DomainAccessPermission);
            yield return typeof(KeyStoreManagerIntent);
            yield return typeof(KeyStoreCommand);
            yield return typeof(KeyStoreCertificateListCommand);
            yield return typeof(KeyStoreCreateSelfSignedCertificateCommand);
            yield return typeof(KeyStoreDriverListCommand);
            yield return typeof(KeyStoreListCommand);
            yield return typeof(KeyStoreOpenCommand);
            yield return typeof(KeyStoreConnectCommand);
            yield return typeof(KeyStoreDriverInfo);
            yield return typeof(KeyStoreDriverInfoCollection);
            yield return typeof(KeyStoreCertificateInfo);
            yield return typeof(KeyStoreCertificateInfoCollection);
            yield return typeof(KeyStoreKeyInfo);
            yield return typeof(KeyStoreKeyInfoCollection);
        }
    }
}

/*
 * Turns change sets and manifest headers into PublicationWriteParameters ready to store. For
 * change sets, the set is written to the repository as an XML stream, its locator and header
 * fields go into a ChangeSetPublication, and that is serialized and, when an
 * ISecurityProtocolProtection was given, wrapped with the key identifier. Manifest headers take a
 * separate static, asynchronous path through IPublicationProtection, get a SHA-256 content key and
 * have the access-control list applied. All paths share one static serializer, and
 * PublicationLoader reverses the change-set path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;
using DORLERIA.Changes;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Replication.Data;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DORLERIA.Streams;
using DORLERIA.Streams.Data;
using DORLERIA.Serialization;
using Security.Interfaces;

namespace DORLERIA.Replication
{
    public class PublicationFactory
    {
        // ------------------------------------------------------------------------
        protected static readonly ReplicationDataSerializer Serializer = new ReplicationDataSerializer();
        // ------------------------------------------------------------------------
        protected string KeyIdentifier { get; }
        /// <summary>
        /// When null, change-set publications are stored unprotected and a warning is logged. When
        /// set, KeyIdentifier must also be set, or CreateProtectedPublication throws.
        /// </summary>
        protected ISecurityProtocolProtection Protection { get; }
        // ------------------------------------------------------------------------
        private static IRepositoryManager RM => RepositoryManager.Instance;
        // ------------------------------------------------------------------------
        public PublicationFactory(ISecurityProtocolProtection protection = null, string keyid = null)
        {
            Protection = protection;
            KeyIdentifier = keyid;
        }
        // ------------------------------------------------------------------------
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning().WithHeader("[{0,-30}] {1}", "DORLERIAReplicationDA", message)
                    .WithData(data).Submit();
            }
        }
        // ------------------------------------------------------------------------
        protected void Check(bool condition, string message = null)
        {
            if (!condition)
            {
                // A failed check throws ApplicationException, using a default message when none is
                // given.
                throw new ApplicationException(message ?? "M4539-06: publication factory CHECK.");
            }
        }
        // ------------------------------------------------------------------------
        public PublicationWriteParameters GetPublicationWriteParameters(StreamReplicationStatus srs)
        {
            // The replication record's existing locator is reused, so nothing is written to the
            // repository on this path.
            ChangeSetPublication csp = this.CreateChangeSetPublication(
                srs.Locator, srs.ChangeSetIdentifier, srs.ChangeSetTime, srs.Author);
            PublicationWriteParameters ppwp = this.GetPublicationWriteParameters(csp);
            return ppwp;
        }
        // ------------------------------------------------------------------------
        public PublicationWriteParameters GetPublicationWriteParameters(ChangeSetPublication publication)
        {
            var result = new PublicationWriteParameters();
            // PublicationLoader expects this same content type and logs a warning for any other
            // value.
            result.ContentType = "x-application/aonrpl-4271-07-03";

            var plaincontent = Serializer.SerializeToArray(publication);
            if (Protection != null)
            {
                // The serialized publication is protected and wrapped together with KeyIdentifier.
                // Without protection, the plain bytes are stored as they are.
                result.Content = this.CreateProtectedPublication(plaincontent);
            }
            else
            {
                this.Warning(true, "W4398-04: unprotected change-set publication.");
                result.Content = plaincontent;
            }
            return result;
        }
        // ------------------------------------------------------------------------
        public static async Task<PublicationWriteParameters> GetPublicationWriteParameters(PublicationManifestHeader pmheader,
            PublicationACL acl = null, IPublicationProtection Protection = null)
        {
            // This static overload is unrelated to the instance Protection property. Here the name
            // refers only to the IPublicationProtection parameter.
            var result = new PublicationWriteParameters();
            if (Protection != null)
            {
                byte[] protectedcontent = await Protection.ProtectContent(Serializer.SerializeToArray(pmheader));
                // The envelope records the content key and locations of the cryptogram.
                // PublicationProtectionExtensions.Pull later reads these same two fields to fetch
                // the key.
                var protpub = new ProtectedPublication
                {
                    KeySource = new CryptogramSource
                    {
                        ContentKey = Protection.CryptogramContentKey,
                        Locations = Protection.Locations.ToList(),
                    },
                    ProtectedContent = protectedcontent,
                };
                result.Content = Serializer.SerializeToArray(protpub);
            }
            else
            {
                result.Content = Serializer.SerializeToArray(pmheader);
            }

            // The content key is the SHA-256 of the final stored bytes, so a protected header and
            // its plain form get different keys.
            result.ContentKey = result.Content.ToSHA256();
            ApplyAccessControl(result, acl);
            return result;
        }
        // ------------------------------------------------------------------------
        public ChangeSetPublication CreateChangeSetPublication(ChangeSet cset)
        {
            // The asynchronous repository write is waited on through Result, so this call blocks
            // until the locator is available.
            IStreamLocator locator = SerializeChangeSetToLocator(cset).Result;
            var csp = this.CreateChangeSetPublication(locator, cset.ID,
                cset.ChangeTime.GetValueOrDefault(), (cset.Author as string));
            return csp;
        }
        // ------------------------------------------------------------------------
        public ChangeSetPublication CreateChangeSetPublication(
            IStreamLocator locator, string changesetid, DateTime changesettime, string author)
        {
            var result = new ChangeSetPublication();
            result.ChangeSetIdentifier = changesetid;
            result.ChangeSetTime = changesettime;
            // Only the encoded locator is kept; the change-set content itself stays in the
            // repository stream.
            result.EncodedLocator = locator.EncodedData;
            result.Author = author;
            return result;
        }
        // ------------------------------------------------------------------------
        public static void ApplyAccessControl(PublicationWriteParameters result, PublicationACL acl)
        {
            if (acl != null)
            {
                // Entries are grouped by permission, and each group replaces the Readers, Writers
                // or Owners list. Any other permission value is ignored, and a null ACL leaves all
                // three lists untouched. Duplicate UPNs are kept.
                foreach (var g in acl.Entries.GroupBy(e => e.Permission))
                {
                    switch (g.Key)
                    {
                        case PublicationPermission.Reader:
                            result.Readers = g.Select(u => u.UPN).ToList();
                            break;

                        case PublicationPermission.Writer:
                            result.Writers = g.Select(u => u.UPN).ToList();
                            break;

                        case PublicationPermission.Owner:
                            result.Owners = g.Select(u => u.UPN).ToList();
                            break;
                    }
                }
            }
        }
        // ------------------------------------------------------------------------
        public static async Task<IStreamLocator> SerializeChangeSetToLocator(ChangeSet cset)
        {
            using (var buffer = new DORLERIAStream())
            {
                new XmlChangeSetSerializer().Write(cset, buffer);
                // The change set is first serialized into a local stream. The stream's locator is
                // then written through the repository manager's writer, and the locator that write
                // returns is passed back.
                return await RM.GetWriter(null).WriteAsync(buffer.Locator);
            }
        }
        // ------------------------------------------------------------------------
        private byte[] CreateProtectedPublication(byte[] plaincontent)
        {
            // The check runs before any content is protected, so a missing key identifier fails
            // before Protect is called.
            Check(KeyIdentifier != null, "E4539-05: key-identifier required.");
            byte[] output;
            var ppub = new ProtectedPublication();
            ppub.ProtectedContent = Protection.Protect(plaincontent);
            ppub.KeyIdentifier = KeyIdentifier;
            output = Serializer.SerializeToArray(ppub);
            return output;
        }
    }
}

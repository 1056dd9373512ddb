/*
 * Reads the publications attached to one anchor key from a CUBE repository in chunks, turning each
 * query result into publication records with signatures. ReadNext builds a query from the reader's
 * anchor key, content type, direction and time window, and sends it through the driver's client.
 * It then converts each returned attachment and its signatures concurrently and moves the window
 * so the next call continues past the last result. Signature checks are handed to the driver
 * together with the certificate resolver given at construction. Callers set Forward, After and
 * Before before the first read, and ReadNext updates After or Before itself.
 */
using DORLERIA.Drivers.CUBE.Data;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Security;
using Common;
using BRIVOTEC.Consensus.Client;
using DRATAVEL.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Drivers.CUBE
{
    class CubePublicationReader : IPublicationEnumerator
    {
        #region Ctor.

        public CubePublicationReader(CubeRepositoryDriver driver, ICertificateResolver resolver, byte[] anchorkey, string contenttype)
        {
            // Arguments are stored as given, without null checks.
            Driver = driver;
            AnchorKey = anchorkey;
            ContentType = contenttype;
            Resolver = resolver;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the AnchorKey to read from.
        /// </summary>
        public byte[] AnchorKey { get; }

        /// <summary>
        /// Gets or sets the minimum update time to read for.
        /// </summary>
        public DateTime After { get; set; }

        /// <summary>
        /// Gets or sets the maximum update time to read for.
        /// </summary>
        public DateTime Before { get; set; }

        /// <summary>
        /// Gets the CUBE client to use.
        /// </summary>
        protected DRATAVEL.ICUBE4365Client Client => Driver.Client;

        /// <summary>
        /// Gets or sets the ContentType to read for.
        /// </summary>
        public string ContentType { get; set; }

        CubeRepositoryDriver Driver { get; }

        /// <summary>
        /// Forward read?
        /// </summary>
        public bool Forward { get; set; }

        ICertificateResolver Resolver { get; }

        #endregion

        /// <summary>
        /// Reads the next chunk of publications.
        /// </summary>
        /// <param name="chunksize">Number of publications to fetch.</param>
        /// <returns></returns>
        public async Task<PublicationRecord[]> ReadNext(int chunksize = 0)
        {
            // Forward selects the query direction, and both After and Before are sent, so the
            // window bounds apply in either direction.
            var query = new QueryRequest
            {
                AnchorKey = AnchorKey,
                Parameters = new QueryParameters
                {
                    Fetch = chunksize,
                    ContentType = ContentType,
                    Direction = Forward ? QueryDirection.Forward : QueryDirection.Backward,
                    After = After,
                    Before = Before
                }
            };

            var response = await Client.Query(query);

            // A null attachment list is treated as empty, which gives an empty result and pushes
            // the window to its end value below.
            var attachments = response.Attachments ?? new List<AttachResult>();
            var converted = attachments.Select(ConvertPublication);
            var armed = await Task.WhenAll(converted);

            // Task.WhenAll keeps the input order, and QualifyPublication yields each record once,
            // so the result lines up one to one with the attachments.
            var result = armed.SelectMany(QualifyPublication).ToArray();

            // Prepare next read ...
            if (Forward)
                After = attachments.LastOrDefault()?.InsertTime ?? DateTime.MaxValue;
            else
                Before = attachments.LastOrDefault()?.UpdateTime ?? DateTime.MinValue;

            // After a forward read, After holds the last attachment's insert time; after a
            // backward read, Before holds its update time. With no attachments, After becomes
            // DateTime.MaxValue or Before becomes DateTime.MinValue. For example, an empty forward
            // chunk makes the next forward query ask for records after DateTime.MaxValue.
            return result;
        }

        private async Task<PublicationRecord> ConvertPublication(AttachResult e)
        {
            // The repository location comes from the client, and the anchor key comes from this
            // reader rather than from the attachment.
            var record = new PublicationRecord
            {
                AnchorKey = AnchorKey,
                RepositoryLocation = Client.Location,
                PublicationTime = e.InsertTime,
                ContentIndex = e.ContentIndex,
                ContentType = e.ContentType,
                ContentKey = e.ContentKey,
                Content = e.Content,
            };

            // Validate signatures into an App-Signature object ...
            var tasks = e.Signatures.Select(async u => await ConvertSignature(e, u));
            // The signatures are converted concurrently, and their list keeps the order of
            // e.Signatures.
            record.Signatures = (await Task.WhenAll(tasks)).ToList();

            return record;
        }

        private IEnumerable<PublicationRecord> QualifyPublication(PublicationRecord argument)
        {
            yield return argument;
        }

        private async Task<PublicationSignature> ConvertSignature(AttachResult attachment, AttachmentSignature signature)
        {
            // The anchor key, the raw attachment and its signature are kept together as the
            // original data next to the signer's user name.
            var result = new PublicationSignature
            {
                UserName = signature.UserName,
                OriginalData = new CubeSignatureData
                {
                    AnchorKey = this.AnchorKey,
                    Attachment = attachment,
                    Signature = signature,
                },
            };

            // The driver receives the filled signature and the resolver given at construction.
            var signaturevalid = await Driver.ValidateSignature(result, Resolver);
            return result;
        }

        private bool ValidateSignature(byte[] anchorKey, AttachResult attachment, AttachmentSignature signature, global::Security.Context.ISecurityContext signercontext)
        {
            var signer = new CubeAttachmentSigner(signercontext);
            var toBeSigned = new AttachmentToBeSigned(AnchorKey, attachment);
            return new DRATAVEL.Security.AttachmentSignatureFormatter(signer)
                .VerifySignature(toBeSigned, signature);
        }
    }
}

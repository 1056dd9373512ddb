/*
 * Pulls the security attachments of the context's anchor from the provider page by page and groups
 * them into the participant collection by attachment index. Update repeats queries of up to 32
 * records, each time moving NotBefore to the insert time of the last record it saw. It stops when
 * a page comes back empty or the provider throws NoMatchException. Each record with a non-null
 * index goes to the ParticipantEntry for that index, which is created the first time that index
 * appears. Defining DEBUG keeps the Conditional Trace calls compiled in.
 */
#define DEBUG
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using QUASADEX.Anchors.Abstract;
using QUASADEX.Anchors.Attachments;
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;
using Common;
using Cube.Exceptions;

namespace QUASADEX.Anchors
{
    #region class AnchorSecurityQuery
    internal class AnchorSecurityQuery
    {
        public ParticipantCollection Collection { get; }
        public IAnchorSecurityContext Context { get; }
        public Cube.Interface.IProvider Provider { get; }

        public AnchorSecurityQuery(IAnchorSecurityContext context, ParticipantCollection collection, Cube.Interface.IProvider provider)
        {
            Context = context ?? throw new ArgumentNullException();
            Collection = collection ?? throw new ArgumentNullException();
            Provider = provider ?? throw new ArgumentNullException();
        }

        protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(AnchorSecurityHandleVerboseTraceFlag));

        [Conditional("DEBUG")]
        private void Trace(string message)
        {
            if (Verbose) Log.CreateDebug().WithHeader(message).Submit();
        }

        public void Update()
        {
            Cube.Interface.AttachmentQuery query;

            query = new Cube.Interface.AttachmentQuery();
            query.ContentTypes = AnchorSecurityHandle.AttachmentContentTypes;
            query.RecordCountLimit = 32;
            query.Forward = true;

            int count = 0;
            int added = 0;

            try
            {
                do
                {
                    // Reset for each page; the do-while condition stops the loop after the first
                    // page that yields no records.
                    count = 0;

                    foreach (Cube.Interface.AttachmentRecord attachment in Provider.Query(Context.Anchor, query))
                    {
                        Trace($"M3594-06: attachment {attachment.ContentKey.To7String()} type {attachment.ContentType.Quote()} index {attachment.Index.Quote()} {attachment.Signatures.Length.ToString()} signature(s) ...");

                        // Advances the query window to the insert time of this record, so the next
                        // page starts from the newest record already seen.
                        query.NotBefore = attachment.InsertTime;
                        count++;

                        if (IsValidSecurityAttachment(attachment, out string index))
                        {
                            if (!Collection.TryGetValue(index, out ParticipantEntry entry))
                            {
                                entry = new ParticipantEntry(Context, index);
                                Collection.Add(entry);
                            }

                            // AddRecord reports whether the entry took the record; only accepted
                            // records are counted.
                            if (entry.AddRecord(attachment)) added++;
                        }
                    }
                }
                while (0 < count);
            }
            catch (NoMatchException)
            { }
        }

        /// <summary>
        /// The only test is a non-null index; signatures and content type are not checked here.
        /// </summary>
        private bool IsValidSecurityAttachment(Cube.Interface.AttachmentRecord record, out string index)
        {
            index = record.Index;
            bool success = (index != null);
            return success;
        }
    }
    #endregion
}

/*
 * Publishes or removes one signed attachment record for an imported publication on the context's
 * provider, depending on the context's import action. To publish, it first queries the anchor for
 * an existing record with the same content key and signer, unless the context forces a rewrite,
 * and attaches only when it finds none. To detach, it removes the record addressed by MIME type,
 * content key, publication index and anchor. A publish failure is caught and kept in Error, while
 * WasUpdated reports whether the provider actually changed.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using Common;
using Cube;
using Cube.Interface.Security;
using System;
using System.Linq;

namespace QUASADEX.Catalog.Import {
    using static Common.LogMessageExtensions;

    internal class AttachmentUpdater: ImportAction {

        #region - - - - - - - Declarations - - - - - - -

        protected Abstract.IAttachmentUpdateParameters Parameters { get; }

        #endregion
        #region - - - - - - - Construction - - - - - - -

        /// <summary>
        /// The parameters must not be null, because the MIME type is derived from the publication
        /// they carry before the constructor returns; a null context throws ArgumentNullException.
        /// </summary>
        public AttachmentUpdater(ICatalogImportContext context, Abstract.IAttachmentUpdateParameters parameters) {
            Context = context ?? throw new ArgumentNullException();
            Parameters = parameters;
            MimeType = ValidateContentType(Item.ContentType);
        }

        #endregion
        #region - - - - - - - Common Properties- - - - - - - 

        protected IAccessControlConverter AccessControlConverter => QUASADEX.Converter.CommonConverters.AccessControlConverter;
        protected byte[] Anchor => Parameters.Anchor;
        protected byte[] ContentKey => Parameters.ContentKey;
        protected object ContentType => Item.ContentType;
        protected string MimeType { get; }
        protected ICatalogImportContext Context { get; }
        public Exception Error { get; private set; }
        protected ICatalogImportPublication Item => Parameters.P;
        private IAttachmentSigner Signer => Context.Signer;
        private Cube.Interface.IProvider Destination => Context.Provider;
        protected Commands.Catalog.IQualifier Qualifier => Parameters.Qualifier;
        public bool WasUpdated { get; private set; }
        /// <summary>
        /// Returns <b>true</b> if logging of export attach records is enabled.
        /// </summary>
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(CatalogImportAttachTraceFlag));

        #endregion
        #region - - - - - - - Common Methods - - - - - - - 

        /// <summary>
        /// Debug records are written only while the attach trace flag is enabled, and their header
        /// carries ToString, so each line names its anchor and content key; warnings are logged
        /// regardless of the flag.
        /// </summary>
        private void Trace(string message, LogSeverity severity = LogSeverity.Information) {
            if (Verbose) {
                Log.CreateDebug().WithSeverity(severity).WithHeader("[{0,-30}] {1}", this, message).Submit();
            }
        }

        private void Warning(string message) {
            Log.Warning("{0}", message);
        }

        /// <summary>
        /// Keeps the last length characters of a longer string and right-pads a shorter one with
        /// spaces, so with length 4, "abcdef" becomes "cdef" and "ab" becomes "ab" followed by two
        /// spaces.
        /// </summary>
        private string PrunAndPad(string s, int length = 50) {
            return (length < s.Length) ? s.Substring(s.Length - length, length) : s.PadRight(length);
        }

        #endregion
        #region - - - - - - - Overrides - - - - - - - 

        public override string ToString() => "ATUP(" + Anchor.To7String() + ", " + ContentKey.To7String() + ")";

        #endregion
        #region - - - - - - - Methods - - - - - - - 

        /// <summary>
        /// Returns true only when this call published or detached the attachment; an attachment
        /// that is already present, a caught write failure, or a detach the provider didn't report
        /// as a delete all return false, and any other import action throws NotSupportedException.
        /// </summary>
        public override bool Execute() {
            switch (Context.ImportAction) {
                case CatalogImportAction.Publish: {
                        var result = false;
                        // Force skips the lookup, so the attachment is written again even when a
                        // matching record already exists.
                        if (Context.Force || !Read()) {
                            Write();
                            // Write catches its own exceptions, so Error is the only sign of a
                            // failed write at this point.
                            if (Error == null) {
                                Trace("writing " + Anchor.To7String() + " attach " + ContentKey.To7String() + " [" + ContentType.ToString().PadRight(30) + "] " + Qualifier.ToDebugString(), LogSeverity.Debug);
                                result = true;
                            }
                        }
                        else {
                            Trace("already");
                            result = false;
                        }
                        return result;
                    }
                case CatalogImportAction.Detach: {
                        var result = Detach();
                        if (result) Trace("detached");
                        return result;
                    }
                default:
                    throw new NotSupportedException("E2265-14: import attachment action [" + Context.ImportAction + "] was not supported.");
            }
        }

        private string ValidateContentType(QUASADEX.ContentType contenttype) => contenttype.GetMimeType();

        /// <summary>
        /// Only record metadata is fetched, for at most 16 records of this MIME type. The first
        /// record that passes AttachmentFilter counts as the existing attachment, so a record from
        /// another signer or with another content key leaves the result false and lets Execute
        /// write.
        /// </summary>
        private bool Read() {
            bool result = false;
            var query = new Cube.Interface.AttachmentQuery {
                WantContent = false,
                ContentTypes = new[] { MimeType },
                RecordCountLimit = 16,
                Forward = false
            };
            var item = Destination.Query(Anchor, query).Where(AttachmentFilter).FirstOrDefault();
            if (item != null && new ByteArrayComparer().Compare(item.ContentKey, ContentKey) == 0) {
                result = true;
            }
            else {
                // not found or wrong content key
            }
            return result;
        }

        private void Write() {
            try {
                var target = new Cube.Interface.AttachmentParameters() {
                    ContentType = MimeType,
                    ContentKey = ContentKey,
                    Index = Context.PublicationIndex
                };
                if (Signer != null) {
                    // The signature is computed before Access is assigned, so target holds no
                    // access list at the moment the signer reads it.
                    target.Signature = Signer.CalculateSignature(Cube.Interface.SignatureType.DefaultFixedAttachment, target, Anchor);
                }
                target.Access = ConvertAccessControl();
                // WasUpdated becomes true only after Attach returns; if Attach throws, the flag
                // stays false and the exception is stored in Error instead.
                Destination.Attach(Anchor, target);
                //
                WasUpdated = true;
            }
            catch(Exception error) {
                Error = error;
                Warning("E2915-06: attachment updater error: " + error.Message);
            }
        }

        private bool Detach() {
            var identifier = new Cube.Interface.AttachmentIdentifier() {
                ContentType = MimeType,
                ContentKey = ContentKey,
                Index = Context.PublicationIndex,
                AnchorKey = Anchor
            };
            var result = Destination.Detach(identifier);
            // Only a Delete disposition counts as a change; any other disposition makes Detach,
            // and therefore Execute, return false.
            WasUpdated = (result.Disposition == Cube.Interface.AttachmentDisposition.Delete);
            return WasUpdated;
        }

        private Cube.Interface.AccessControl ConvertAccessControl() {
            // The item's access list is cast to IObjectWithAccessControl, so a list of another
            // type throws InvalidCastException. A missing list, or one that yields no specifier,
            // falls back to the context's default access control.
            AccessControlSpecifier access = ((IObjectWithAccessControl)Item.AccessControl)?.GetAccessControl() ?? Context.DefaultAccessControl;
            return AccessControlConverter.ConvertToCubeAccessControl(null, access);
        }

        private bool AttachmentFilter(Cube.Interface.AttachmentRecord record) {
            // Needs a signer, because its key ID is read for every record; a record passes only if
            // one of its signatures is by that key and its content key matches byte for byte.
            return record.Signatures.Any(e => e.Signer == Signer.KeyID) && new ByteArrayComparer().Compare(record.ContentKey, ContentKey) == 0;
        }

        #endregion
    }
}

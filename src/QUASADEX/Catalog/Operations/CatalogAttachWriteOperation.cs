using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Security;
using QUASADEX.Commands;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using Cube.Interface;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Operations;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Implements the CATALOG ATTACH command.
    /// </summary>
    public class CatalogAttachWriteOperation : CatalogOperation
    {        
        private readonly Parameters P = new Parameters();

        #region "lifecycle"

        /// <summary>
        /// Instantiate operation instance.
        /// </summary>
        /// <param name="ec">parent execution context.</param>
        public CatalogAttachWriteOperation(IExecutionContext ec, OperationJournalWriter journal = null)
            : base(ec, journal)
        {
            // Each argument is resolved lazily on first use, so every With... call must happen
            // before Execute; after a value is read, later changes to its parameter are never
            // seen.
            _sigtype = new System.Lazy<SignatureType>(ValidateSignatureType);
            _content = new System.Lazy<ContentSpecifier>(ValidateContent);
            _acl = new System.Lazy<AccessControlSpecifier>(ValidateAccessControl);
            // ValidateContentType reads Content, so resolving the content-type also resolves the
            // content specifier first.
            _ctq = new System.Lazy<QUASADEX.ContentTypes.ContentTypeSet>(ValidateContentType);
            _anchors = new System.Lazy<byte[][]>(ComputeAnchors);
            _index = new System.Lazy<string>(ValidateIndex);
        }

        private readonly System.Lazy<QUASADEX.ContentTypes.ContentTypeSet> _ctq;

        private readonly System.Lazy<byte[][]> _anchors;

        private readonly System.Lazy<AccessControlSpecifier> _acl;
        
        private readonly System.Lazy<ContentSpecifier> _content;
        
        private readonly System.Lazy<SignatureType> _sigtype;

        private readonly System.Lazy<string> _index;

        /// <summary>
        /// Gets the computed (cached) access-control specifier.
        /// </summary>
        protected AccessControlSpecifier ACL
        {
            get => _acl.Value;
        }

        /// <summary>
        /// Gets the computed (cached) anchors.
        /// </summary>
        protected byte[][] Anchors
        {
            get => _anchors.Value;
        }

        /// <summary>
        /// Gets the computed (cached) content specifier.
        /// </summary>
        protected ContentSpecifier Content
        {
            get => _content.Value;
        }

        /// <summary>
        /// Gets the stream locator for the content when stored.
        /// </summary>
        public QUASADEX.Commands.Storage.Locators.Streams.DigestStreamLocator ContentLocator { get; private set; }

        /// <summary>
        /// Gets the computed (cached) content-type.
        /// </summary>
        protected QUASADEX.ContentTypes.ContentTypeSet ContentTypes
        {
            get => _ctq.Value;
        }

        /// <summary>
        /// Gets the computed (cached) index.
        /// </summary>
        protected string Index
        {
            get => _index.Value;
        }

        /// <summary>
        /// Gets a value that indicates if permissions are to be added or whether the current permissions shall be replaced.
        /// </summary>
        public bool ReplacePermissions
        {
            // A null flag counts as false, so permissions are added unless replacement is asked
            // for.
            get => base.ExpressionConverter.ConvertToBoolean(EC, P.ReplacePermissions ?? false, false);
        }

        /// <summary>
        /// Gets the computed (cached) signature type.
        /// </summary>
        protected SignatureType SignatureType
        {
            get => _sigtype.Value;
        }

        /// <summary>
        /// Always return true.
        /// </summary>
        public override bool UseDefaultIdentity
        {
            get => true;
        }

        /// <summary>
        /// Gets a value that indicates if verbose mode is active.
        /// </summary>
        protected bool Verbose
        {
            get => ClassTrace.IsTraceEnabled(typeof(CatalogAttachmentTraceFlag)) || base.ShowVerbose;
        }

        #endregion        

        #region "operation methods"

        /// <summary>
        /// Remembers the identity for the operation.
        /// </summary>
        public CatalogAttachWriteOperation WithActor(object argument)
        {
            base.SetActor(argument);

            return this;
        }

        /// <summary>
        /// Remembers the attachment anchor for the operation.
        /// </summary>
        public CatalogAttachWriteOperation WithAnchor(object argument)
        {
            P.Anchor = argument;

            return this;
        }

        /// <summary>
        /// Remembers the signature type for the operation.
        /// </summary>
        public CatalogAttachWriteOperation WithSignatureType(object argument)
        {
            P.SignatureType = argument;

            return this;
        }

        /// <summary>
        /// Remembers the index for the operation.
        /// </summary>
        public CatalogAttachWriteOperation WithIndex(object argument)
        {
            P.Index = argument;

            return this;
        }

        /// <summary>
        /// Remembers the optional storage for the operation.
        /// </summary>
        public CatalogAttachWriteOperation WithCatalog(object argument)
        {
            SetSource(argument);

            return this;
        }

        /// <summary>
        /// Remembers the content-type of the attachment for the operation.
        /// </summary>
        /// <param name="argument"></param>
        public CatalogAttachWriteOperation WithContentType(object argument)
        {
            P.ContentType = argument;

            return this;
        }

        /// <summary>
        /// Remembers the content of the attachment for the operation.
        /// </summary>
        public CatalogAttachWriteOperation WithContent(object argument)
        {
            P.Content = argument;

            return this;
        }

        /// <summary>
        /// Remembers the access-control to be applied as a result of this operation.
        /// </summary>
        public CatalogAttachWriteOperation WithAccessControl(object argument)
        {
            P.AccessControl = argument;

            return this;
        }

        /// <summary>
        /// Remembers the flag indicating that principals on permissions or permissions are to be replaced.
        /// </summary>
        public CatalogAttachWriteOperation WithReplacePermissions(object argument)
        {
            P.ReplacePermissions = argument;

            return this;
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        /// <returns></returns>
        public CatalogAttachResult Execute()
        {
            var verbose = this.Verbose;
            var count = 0;

            base.CreateJournal(GetType().Name);

            var header = Log.CreateDebug();

            CatalogAttachResult result;

            var list = new List<CatalogAttachResultItem>();

            try
            {
                // Reading Anchors here makes a missing anchor fail before any content is stored.
                var anchors = Anchors;
                var p = base.Provider;
                var ap = new AttachmentParameters();  // step: attachment params

                // Index may be null; the journal then leaves out the Index element.
                ap.Index = Index;

                // Content is stored once and the same key is shared by every attachment made
                // below.
                var ck = PutContent();

                ap.ContentKey = ck;

                // The locator is set before the attach loop, so it stays readable after a later
                // failure.
                this.ContentLocator = new QUASADEX.Commands.Storage.Locators.Streams.DigestStreamLocator(ck);

                // Access control is set once on the shared parameters and sent with every
                // attachment.
                SetAccessControl(ap);

                // One attachment is made per MIME type per anchor; for example 2 types and 3
                // anchors give 6 attach calls.
                foreach (var mime in base.ContentTypeConverter.ConvertToMimeList(this.ContentTypes))
                {
                    // The same parameter object is reused, so the content type and signature are
                    // overwritten on each pass.
                    ap.ContentType = mime;

                    foreach (var a in this.Anchors)
                    {
                        // The signature depends on the current content type and anchor, so it is
                        // worked out again for every pair.
                        ap.Signature = CalculateSignature(SignatureType, ap, a);  // step: sign with anchor

                        // build journal node 

                        using (base.Journal.CreateBracket("AttachmentIdentifier"))
                        {
                            base.Journal.Write("Anchor", a);
                            base.Journal.Write("ContentType", ap.ContentType);

                            if (ap.Index != null)
                            {
                                base.Journal.Write("Index", ap.Index);
                            }

                            base.Journal.Write("ContentKey", ap.ContentKey);
                            if (ap.Signature != null)
                            {
                                base.Journal.Write("Signature", ap.Signature);
                            }
                        }

                        // attach

                        var ar = base.Provider.Attach(a, ap);

                        // A null result is only warned about; the pair still counts as sent, so
                        // count can be larger than the number of items.
                        if (ar != null)
                        {
                            list.Add(ConvertAttachmentResult(ap, ar));
                        }
                        else
                        {
                            base.Warning("W2203-04: provider ATTACH did not return a result.");
                        }

                        // Count tracks attach calls, not confirmed results.
                        count++;
                    }
                }

                // compose result

                result = new CatalogAttachResult();
                result.CatalogURI = this.SourceURI;
                result.ContentKey = new SessionIdentifier(ck);
                result.ContentLocator = base.StreamLocatorConverter.UnParse(this.ContentLocator);
                result.Anchors = this.Anchors.Select(e => new SessionIdentifier(e)).ToList();
                result.Index = Index;
                result.Items = list.ToArray();

                // This message keeps the E-prefixed code even on success; the severity stays at
                // debug.
                header = header.WithHeader("E2203-03: catalog {0} attachment(s) sent.", count);
            }
            catch (Exception error)
            {
                // The journal is still closed in finally with the error header, and the exception
                // is rethrown unchanged.
                header = header.WithSeverity(LogSeverity.Error)
                    .WithHeader("E2203-03: {0}", "catalog attach error:\n" + error.ToSummaryString())
                    .WithExceptionData(error);

                throw;
            }
            finally
            {
                EndJournal(header, verbose);
            }

            return result;
        }

        #endregion        

        #region "helper methods"

        /// <summary>
        /// Computes the signature-type to be calculated by the attachment operation.
        /// </summary>
        /// <returns></returns>
        private SignatureType ValidateSignatureType()
        {
            SignatureType result;

            if (P.SignatureType != null)
            {
                // A non-null argument must already be a SignatureType; any other type throws an
                // InvalidCastException here.
                result = (SignatureType)P.SignatureType;
            }
            else
            {
                // With no signature type given, Sha384WithRsa is used.
                result = SignatureType.DefaultFixedAttachment;
            }

            // Resolving the signature type writes to the journal, so its first use should come
            // after CreateJournal.
            base.Journal.Write("SignatureType", result);

            return result;
        }

        /// <summary>
        /// Transforms the arguent into a content specifier.
        /// </summary>
        private ContentSpecifier ValidateContent()
        {
            return base.ContentConverter.ConvertToSpecifier(EC, P.Content);
        }

        /// <summary>
        /// Converts a <see cref="IAttachmentResult"/> type into a global <see cref="CatalogAttachResultItem"/> type.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private CatalogAttachResultItem ConvertAttachmentResult(AttachmentParameters apar, AttachmentResult item)
            => new CatalogAttachResultItem()
            {
                Anchor = new SessionIdentifier(item.AnchorKey),
                InsertTime = item.InsertTime,
                UpdateTime = item.UpdateTime,
                Signature = apar.Signature == null ? null : ConvertSignature(apar.Signature)
            };

        /// <summary>
        /// Converts an <see cref="AttachmentSignature"/> into a global <see cref="CatalogSignatureResult"/> type.
        /// </summary>
        /// <param name="signature"></param>
        /// <returns></returns>
        private CatalogSignatureResult ConvertSignature(AttachmentSignature signature)
            => new CatalogSignatureResult
            {
                SignatureType = signature.SignatureType,
                VerifyData = signature.VerifyData,
                Identifier = signature.Signer,
                Signer = base.Actor
            };

        /// <summary>
        /// Prepares the content-type from the context.
        /// </summary>
        private QUASADEX.ContentTypes.ContentTypeSet ValidateContentType()
        {
            if (_content == null) throw new System.InvalidOperationException();

            var 
            arg = P.ContentType;
            QUASADEX.ContentTypes.ContentTypeSet ctq;

            // An explicit content-type argument wins over the type carried by the content.
            if (arg != null)
            {
                ctq = base.ContentTypeConverter.ConvertToClass(EC, arg);
            }
            else if (this.Content.ContentType != null)
            {
                ctq = base.ContentTypeConverter.ConvertToClass(EC, this.Content.ContentType);
            }
            else
            {
                // With no type from either place the set is empty, which is then rejected below.
                ctq = new QUASADEX.ContentTypes.ContentTypeSet();
            }

            // A null or empty set throws, because each attachment needs at least one MIME type.
            if ((ctq == null) || !ctq.Values.Any())
            {
                throw new System.ArgumentException("E3151-13: missing content-type for catalog attach.");
            }

            return ctq;
        }

        /// <summary>
        /// Prepares the index from the context.
        /// </summary>
        private string ValidateIndex()
        {
            return base.ExpressionConverter.ConvertToString(EC, P.Index);
        }

        /// <summary>
        /// Prepares the access control from the context.
        /// </summary>
        private AccessControlSpecifier ValidateAccessControl()
        {
            return base.AccessControlConverter.ConvertToAccessControl(base.EC, P.AccessControl, false);
        }

        /// <summary>
        /// Prepares the <see cref="AttachmentParameters"/> by sending access control.
        /// </summary>
        private void SetAccessControl(AttachmentParameters apar)
        {
            // A null ACL or one with no entries leaves Access unset, so the provider gets no
            // access control.
            if ((ACL != null) && (0 < ACL.Entries.Count))
            {
                apar.Access = base.AccessControlConverter.ConvertToCubeAccessControl(EC, this.ACL);
                // Mode decides whether the provider adds these entries or replaces the current
                // permissions.
                apar.Access.Mode = (this.ReplacePermissions ? AccessModificationMode.Replace : AccessModificationMode.Merge);
            }

            base.Journal.Write("AccessControl", apar.Access);
        }

        /// <summary>
        /// Retains the content for the attachment operation.
        /// </summary>
        /// <returns></returns>
        private byte[] PutContent()
        {
            byte[] result;
            System.IO.Stream data;

            // Content that is already a digest is taken to be stored; its data is used as the key
            // and nothing is uploaded.
            if (Content is DigestContentSpecifier digest)
            {
                result = digest.Data;
            }
            else
            {
                data = base.ContentConverter.ConvertToStream(EC, this.Content);
                // Any other content is streamed to the provider, and the key it returns is used.
                result = base.Provider.Put(data);
            }

            return result;
        }


        /// <summary>
        /// Prepares the anchors to use for ATTACH.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        private byte[][] ComputeAnchors()
        {
            // ensure presence

            var arg = P.Anchor;

            base.Journal.Write("Anchor.Argument", arg);

            // convert

            var result = base.AnchorConverter.ConvertToAnchorBytes(EC, arg).ToList();

            // Anchors that convert to an empty list throw, so an attach always has at least one
            // anchor.
            if (!result.Any())
            {
                throw new System.ArgumentException("E3151-14: anchor required for catalog attach.");
            }

            // Anchor.Argument is journaled before conversion and Anchor.Data after it, so a
            // conversion failure still shows the raw input.
            base.Journal.Write("Anchor.Data", result.Select(e => e.To20String()).ToSeparatorList(" "));

            // return

            return result.ToArray();
        }

        #endregion
        
        private class Parameters
        {
            public object SignatureType;

            public object Index;
            
            public object ContentType;

            public object Content;
            
            public object Anchor;
                        
            public object AccessControl;
            
            public object ReplacePermissions;
        }

    }
}

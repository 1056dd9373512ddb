/*
 * Default content I/O for namespaces, storing and loading stream content by digest in an
 * IStreamRepository. WriteContent validates the destination and uploads the stream unless the
 * repository already holds the original digest. It then requires the resulting digest to match and
 * returns static content bound to that destination. ReadContent fetches by the original digest
 * from the given source or from the content's selected repository.
 */
using DORLERIA.Streams;
using System;
using System.IO;
using Common;
using DORLERIA.Changes;
using DORLERIA.Content.Streams;
using DORLERIA.Interfaces;
using DORLERIA.Repositories;
using DORLERIA.Exceptions;
using DORLERIA.Diagnostics;

namespace DORLERIA.Namespaces.Implementation
{
    public abstract class Namespace05ContentIO : Namespace04Attributes
    {
        //---------------------------------------------------------------------------
        protected override IStreamContent WriteContent(
            Stream stream,
            IStreamContent original,
            object destination,
            DORLERIA.Interfaces.ITransferContext tc,
            IDirectedStreamContent directed)
        {
            // The warning is suppressed only while tracing is enabled for
            // DisableNamespaceSecurityWarningsTraceFlag.
            if (!ClassTrace.IsTraceEnabled(typeof(DisableNamespaceSecurityWarningsTraceFlag))) { Log.Warning($"W2069-08: namespace [{this}] method [WriteContent] is bare; please override; *** NO SECURITY ***"); }

            // A destination that is not an IStreamRepository throws ArgumentException.
            var r = ValidateRepository(destination);
            var digest = WriteRepositoryStream(r, original.OriginalDigest, stream);
            // The stored digest must equal the caller's original digest, otherwise the write
            // fails.
            if (!new ByteArrayComparer().Equals(original.OriginalDigest, digest))
            {
                throw new Exception($"[{this}] write content error: digest mismatch.");
            }
            // The new content keeps the original digest and file size, with the destination
            // recorded as its selected repository.
            var content = new StaticStreamContent(digest, original.FileSize, null, false);
            content.SetSelectedRepository(destination);
            return content;
        }


        //---------------------------------------------------------------------------
        protected override Stream ReadContent(IStreamContent original, object source)
        {
            // A null source falls back to the repository already recorded on the content.
            source = source ?? original.SelectedRepository;
            var r = ValidateRepository(source);
            var stream = r.Get(original.OriginalDigest, null);
            return stream;
        }

        IStreamRepository ValidateRepository(object argument)
            => argument as IStreamRepository ?? throw new ArgumentException($"[{this}] repository [{argument}] is not supported.");

        byte[] WriteRepositoryStream(IStreamRepository destination, byte[] d, Stream stream)
        {
            byte[] digest;
            // Head with a known digest skips the upload when the repository already holds it;
            // otherwise Put stores the stream, and its returned digest must equal d or
            // DigestMismatchException is thrown.
            if (d == null || !destination.Head(d, null))
            {
                digest = destination.Put(stream, null);
                if (!new ByteArrayComparer().Equals(d, digest))
                {
                    throw new DigestMismatchException($"E3159-07: namespace writing repository [{destination}] digest mismatch.");
                }
            }
            else
            {
                digest = d;
            }

            return digest;
        }
    }
}

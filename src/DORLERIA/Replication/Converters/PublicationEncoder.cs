/*
 * Turns publication records back into objects, choosing a decoder by the record's content type:
 * change-sets, collection manifests, or one of several manifest-header types. Change-set content
 * may be wrapped in a ProtectedPublication envelope, opened with a fixed protection or with one
 * fetched per key identifier. Manifest envelopes are opened through a cached cryptogram. Each
 * decoded object is stamped with the record's time and, where applicable, its type, key and
 * signatures, and every failure inside Decode is logged and rethrown as
 * PublicationDecodingException.
 */
using DORLERIA.Diagnostics;
using DORLERIA.Exceptions;
using DORLERIA.Publications.Data;
using DORLERIA.Replication.Data;
using DORLERIA.Repositories;
using DORLERIA.Security;
using Common;
using Security.Interfaces;
using System;
using System.Linq;

namespace DORLERIA.Replication.Converters
{
    //
    // Decodes ontology changesets and manifests, which are the content of DORLERIA publications.
    //
    public class PublicationEncoder
    {
        /// <summary>
        /// Set only by the second constructor; when present it wins over ProtectionSource and is
        /// also applied to content that has no envelope.
        /// </summary>
        ISecurityProtocolProtection Protection { get; }

        /// <summary>
        /// Set only by the first constructor; it is asked for a protection using the envelope's key
        /// identifier.
        /// </summary>
        Func<string , ISecurityProtocolProtection> ProtectionSource { get; }

        /// <summary>Constructs a publication encoder using a source of protection keys</summary>
        /// <param name="protectionsource">returns the protection for a given key identifier, used to decrypt the content</param>
        public PublicationEncoder(Func<string , ISecurityProtocolProtection> protectionsource)
        {
            this.ProtectionSource = protectionsource;
        }

        /// <summary>Constructs a publication encoder using a protection key</summary>
        /// <param name="protection">the symmetric protection key, used to decrypt the content</param>
        public PublicationEncoder(ISecurityProtocolProtection protection = null)
        {
            Protection = protection;
        }

        /// <summary>
        /// Each access builds a new serializer, so no serializer state is shared between calls.
        /// </summary>
        public static ReplicationDataSerializer Serializer => new ReplicationDataSerializer();

        /// <summary>decodes a publication record's content and returns the corresponding object</summary>
        /// <returns>the corresponding POCO structure that was decoded.</returns>
        public object Decode(PublicationRecord record)
        {
            try
            {
                switch (record.ContentType)
                {
                    case "x-application/aonrpl-4271-07-03":
                        return DecodeChangeSetPublication(record);

                    case "x-application/aonrpl-4271-07-01":
                        return DecodeCollectionManifest(record.Content, record.PublicationTime);

                    case "x-application/pub-4381-20-02":
                    case "x-application/pub-4381-20-01":
                    case "x-application/colsec-4394-10-01": // v1.1.0092-26: collections
                    case "x-application/pub-4504-17-repository": // v1.1.0140-18: organization-collection merge
                    case "x-application/message-4530-05": // v1.1.0147-07: profile-multiple-choice prototype
                    case "quasadex/group-cert-4535-09": // v1.1.0147-7 announce group creation
                        return DecodeManifest(record);

                    // Unrecognised types throw here and, like every other failure, are logged and
                    // wrapped below.
                    default:
                        throw new ArgumentException($"E4367-15: DORLERIA publication content-type {record.ContentType.Quote()} was not supported.");
                }
            }
            catch(Exception ex)
            {
                Log.CreateWarning()
                    .WithHeader("E4401-02: publication decoding error:")
                    .WithFormattedData(record)
                    .WithExceptionData(ex)
                    .Submit();
 
                // Callers see a single exception type whatever the cause, with the original kept
                // as the inner exception.
                throw new PublicationDecodingException("E4401-02: publication decoding error.", ex);
            }
        }

        /// <summary>Decode a publicaiton record and return the original POCO data type of the publication (the original argument to encode).</summary>
        public T Decode<T>(PublicationRecord record)
        {
            object objectfromstream = this.Decode(record);
            // A type mismatch throws ApplicationException directly, outside the wrapping done by
            // Decode; a null result also fails the is test.
            if (objectfromstream is T)
                return (T)objectfromstream;
            else
                throw new ApplicationException($"E4369-10: DORLERIA unexpected [{objectfromstream}].");
        }

        CollectionManifestPublication DecodeCollectionManifest(byte[] content, DateTime ptime)
        {
            CollectionManifestPublication manifest = Serializer.DeserializeFromBuffer<CollectionManifestPublication>(content);
            // The time comes from the record, replacing whatever the serialized manifest held.
            manifest.PublicationTime = ptime;
            return manifest;
        }

        ChangeSetPublication DecodeChangeSetPublication(DORLERIA.Publications.Data.PublicationRecord record)
        {
            byte[] decodebuffer = record.Content;

            // The content is first read as an untyped object only to detect an envelope;
            // unprotected content is later deserialized again as ChangeSetPublication.
            object deserializedobject = Serializer.DeserializeFromBuffer<Object>(decodebuffer);
            if (deserializedobject is ProtectedPublication pp)
            {
                // fetch the CPK
                var cpk = this.Protection ?? this.ProtectionSource?.Invoke(pp.KeyIdentifier);
                // With neither a fixed protection nor a source that returns a key, decoding stops
                // here.
                if (null == cpk)
                {
                    throw new ProtectionKeyUnavailableException($"E4539-07: protection key {pp.KeyIdentifier}  unavailable.");
                }
                else
                {
                    decodebuffer = cpk.UnProtect(pp.ProtectedContent);
                }
            }

            // When a fixed Protection is set, it is also applied to content that had no envelope.
            if (null != this.Protection && !(deserializedobject is ProtectedPublication))
            {
                decodebuffer = this.Protection.UnProtect(decodebuffer);
            }

            // After unwrapping, the buffer must hold a ChangeSetPublication; its time and type are
            // then overwritten from the record.
            ChangeSetPublication change = Serializer.DeserializeFromBuffer<ChangeSetPublication>(decodebuffer);
            change.PublicationTime = record.PublicationTime;
            change.ContentType = record.ContentType;
            return change;
        }

        public PublicationManifestHeader DecodeManifest(PublicationRecord record)
        {
            object deserializedobject = Serializer.DeserializeFromBuffer<object>(record.Content);
            if (deserializedobject is ProtectedPublication pp)
            {
                // Only envelopes naming a cryptogram source are opened here; the cache lookup and
                // the unprotect are awaited synchronously through Result, blocking the calling
                // thread.
                if (null != pp.KeySource)
                {
                    // fetch the cryptogram
                    var ip = DORLERIACryptogramCache.Lookup(pp.KeySource).Result;
                    if (null != ip)
                    {
                        // The opened content is deserialized again, so the inner object decides
                        // the type check below.
                        deserializedobject = Serializer.DeserializeFromBuffer <object> (ip.UnProtectContent(pp.ProtectedContent).Result);
                    }
                    else
                    {
                        throw new CryptogramProtectedException("E5000-16: unable to decrypt cryptogram.");
                    }
                }
                else
                {
                    throw new NotSupportedException("E5000-13: TODO: unprotect protected publication.");
                }
            }
            // Anything other than a manifest header, protected or not, is rejected.
            var manifest = deserializedobject as PublicationManifestHeader;
            if (null == manifest)
            {
                throw new ArgumentException("E5000-14: expected publication-manifest header.");
            }
            // Record, signatures, time and content key are taken from the record, overriding any
            // serialized values.
            manifest.Record = record;
            manifest.Signatures = record.Signatures;
            manifest.PublicationTime = record.PublicationTime;
            manifest.ContentKey= record.ContentKey;
            return manifest;
        }
    }
}

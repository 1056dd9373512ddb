/*
 * Decrypts encapsulated content by finding a cryptogram whose recipient has a private key. Read
 * walks the EncryptionCryptogram entries in order and resolves each recipient, either as the
 * required actor or through session identity resolution. For the first recipient with a private
 * key it imports the key, stores a stream protection built from it, and decrypts the content into
 * memory. Failures are collected instead of thrown. When no cryptogram works, one
 * EncryptionKeyUnavailableException carries them all together with the count of cryptograms tried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Trust;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using QUASADEX.Converter;
using QUASADEX.Operations;
using Security;
using Security.Interfaces;
using Security.Interfaces.Certificates;
namespace QUASADEX.Security
{
    /// <summary>
    /// Encryption decryptor handles the mechanics of taking encrypted contents and decrypting the
    /// contents with an appropriate encryption key.
    /// </summary>
    internal class EncryptionReader : StandardOperation, IEncryptionReader
    {
        /// <summary>
        /// Set from the first argument ever passed to Read and reused on later calls, whatever
        /// argument they pass.
        /// </summary>
        private EncapsulatedContentSpecifier _encapsulated;
        /// <summary>
        /// Written by SetProtection and read by DecryptContent, so the protection must be set
        /// before decryption.
        /// </summary>
        private global::Security.Interfaces.ISecurityStreamProtection _protection;

        public override bool UseDefaultIdentity => true;

        public EncryptionReader(IExecutionContext ec, OperationJournalWriter journal = null)
                : base(ec, journal)
        {
        }


        /// <summary>
        /// Returns this reader so that calls can be chained before Read.
        /// </summary>
        public IEncryptionReader WithActor(object argument)
        {
            SetActor(argument);
            return this;
        }

        /// <summary>
        /// Reads encapsulated encryption content and performs an update of the status and descends into the cryptogram.
        /// </summary>
        /// <param name="argument">Text contentspecifiers for each read of encryption-contentspecifier.</param>
        public Stream Read(object argument)
        {
            Stream s = null;

            List<Exception> excep = new List<Exception>();

            IEncryptionKeyHandle ekh;

            IPrincipalHandle principal;

            int passcount = 0;
            EncapsulatedContentSpecifier ec;
            try
            {
                ec = ValidateArgument(argument);

                foreach (EncryptionCryptogram e in ec.Cryptograms.OfType<EncryptionCryptogram>())
                {
                    // A byte-array recipient becomes a Base32 string that identity resolution can
                    // use as a name.
                    object recipient = ValidateRecipient(e.Recipient);

                    try
                    {
                        // A cryptogram with no recipient is tried with the actor, and
                        // ActorRequired is expected to fail when no actor is set; that failure is
                        // caught below like any other.
                        principal = (recipient == null) ? ActorRequired : Target.ResolveIdentity(recipient, new SessionResolutionScope());
                        // Recipients without a private key are skipped; only the actor's own
                        // missing key is recorded as an error.
                        if (principal.HasPrivateKey)
                        {
                            ekh = ImportCryptogram(principal, e.Data);
                            SetProtection(new global::Security.ProtectionFactory(principal).CreateProtection(ekh));

                            s = DecryptContent(principal, ec.Content);
                            // Stops at the first cryptogram that decrypts, so it is not added to
                            // passcount.
                            break;
                        }
                        else
                        {
                            if (principal == Actor)
                            {
                                excep.Add( new PrincipalPrivateKeyUnavailableException("W2382-18: encryption principal [" + principal + "] has no private key.") );
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are recorded and the next cryptogram is tried, so one bad
                        // cryptogram does not stop the search.
                        excep.Add(ex);

                        Warning("W2243-08: cryptogram " + ((recipient == null) ? "unidentified" : "[" + recipient + "]") +
                                " was not used:\n" +
                                ex.ToSummaryString());
                    }

                    // Counts every cryptogram that did not end the loop. Example: three unusable
                    // cryptograms give "3 cryptograms were processed".
                    ++passcount;
                }

                if (s == null)
                {
                    throw new EncryptionKeyUnavailableException("E2243-09: encapsulated content inaccessible, no suitable decryption key was found for " + (Actor?.QualifiedName?.Quote() ?? "anonymous")
                                                                + ", " + passcount + " cryptograms were processed.", excep);
                }
            }
            finally
            {
                // do nothing.
            }

            return s;
        }


        private void SetProtection(global::Security.Interfaces.ISecurityStreamProtection argument)
        {
            _protection = argument;
        }

        private IEncryptionKeyHandle ImportCryptogram(IPrincipalHandle p, object data)
        {
            IEncryptionKeyHandle ekh = null;

            // The cryptogram data may be any content the converter accepts and is reduced to raw
            // bytes before the key is imported.
            byte[] ec = ContentConverter.ConvertToByteArray(EC, data);
            ekh = new global::Security.EncryptionFactory().ImportEncryptionKey(p, ec);

            return ekh;
        }

        private EncapsulatedContentSpecifier ValidateArgument(object argument)
        {
            if (_encapsulated == null)
            {
                if (argument is EncapsulatedContentSpecifier)
                {
                    _encapsulated = (EncapsulatedContentSpecifier)argument;
                }
                else
                {
                    throw new ArgumentException("E2243-06: expected encapsulated content.");
                }
            }

            return _encapsulated;
        }

        /// <summary>
        /// Compare the recipient claim of a cryptogram to the actual expected values which are stored with the owner of the
        /// encryption tool (ie session or process mechanic).
        /// </summary>
        /// <param name="id">A principal identifier, i.e. DNS name, or user-name optionally qualified with device information.</param>
        private object ValidateRecipient(object id)
        {
            // Non-null values that are not byte arrays are logged as a warning and returned
            // unchanged.
            if (id is byte[])
            {
                id = ((byte[])id).ToBase32();
            }
            else if (id != null)
            {
                Warning("W2364-05: recipient identifier [" + id + "] is dubious.");
            }
            
            return id;
        }

        /// <summary>
        /// Decrypts the encapsulated content into a readable stream.
        /// </summary>
        /// <param name="content">Un-decrypted encapsulated content.</param>
        /// <returns>Decrypted output stream.</returns>
        private Stream DecryptContent(IPrincipalHandle p, object content)
        {
            // Null content yields an empty stream rather than an error.
            MemoryStream ms = new MemoryStream();

            if (content != null)
            {
                Stream encryptedstream = ContentConverter.ConvertToStream(EC, content);

                _protection.UnProtect(encryptedstream).CopyTo(ms);
                // Rewound so the caller reads the decrypted bytes from the start.
                ms.Position = 0;
            }
            else 
            {
                // return an empty stream
            }

            return ms;
        }
    }
}

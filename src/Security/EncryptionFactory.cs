/*
 * Creates and imports encryption key handles and wraps an original digest as a symmetric key.
 * Import reads the leading identifier, the same one KeyExchange1675Serializer writes first, to
 * choose the handle type, then gives the whole buffer to that handle's ImportCryptogram.
 */
using Common;
using Security.Exceptions;
using Security.Interfaces;
using Security.Methods;
using Security.Methods.Symmetric;
using System;
using System.IO;

namespace Security
{
    public class EncryptionFactory
    {
        public IEncryptionKeyHandle CreateEncryptionKey(IServiceProvider sp)
        {
            return new KeyCryptogram2(sp);
        }

        public IEncryptionKeyHandle ImportEncryptionKey(IServiceProvider sp, byte[] data)
        {
            // This stream only reads the identifier; the handle receives data from its start,
            // identifier included.
            var stor = new MemoryStream(data);
            var sid = (SecuritySerializationIdentifier)(int)stor.ReadVarInteger();

            //
            // import calls do not know what type of key handle required, we use this to pick the correct one:
            //
            IEncryptionKeyHandle result;

            switch(sid)
            {
                case SecuritySerializationIdentifier.KeyCryptogram2:
                    result = new Methods.KeyCryptogram2(sp);
                    break;

                default:
                    // Any identifier other than KeyCryptogram2 is rejected before anything is
                    // imported.
                    throw new NotSupportedException("E2405-16: cryptogram type " + sid.ToString() + " was not supported.");
            }
            result.ImportCryptogram(data);
            return result;
        }

        public ISymmetricKeyHandle CreateOriginalDigestSymmetricKey(byte[] originaldigest)
        {
            return new OriginalDigestSymmetricKey(originaldigest);
        }
    }
}

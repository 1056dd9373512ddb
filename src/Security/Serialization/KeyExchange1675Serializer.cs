/*
 * Writes and reads the RSA-OAEP key encryption cryptogram as a sequence of variable-length fields:
 * the KeyCryptogram2 identifier, the key encryption method, then C1, C2 and Q as buffers. The
 * leading identifier is the one EncryptionFactory.ImportEncryptionKey switches on.
 */
using Common;
using Security.Methods;
using System;
using System.IO;

namespace Security.Serialization
{
    public class KeyExchange1675Serializer
    {
        public byte[] Serialize(KeyEncryptionCryptogramInformation argument)
        {
            using (var cgram = new MemoryStream())
            {
                cgram.WriteVarInteger((long)SecuritySerializationIdentifier.KeyCryptogram2);
                cgram.WriteVarInteger((long)KeyEncryptionMethod.KemRsaOaep);
                cgram.WriteVarBuffer(argument.C1);
                cgram.WriteVarBuffer(argument.C2);
                cgram.WriteVarBuffer(argument.Q);
                return cgram.ToArray();
            }
        }

        public KeyEncryptionCryptogramInformation Deserialize(byte[] data)
        {
            var cgram = new MemoryStream(data);

            var cgramtype = (SecuritySerializationIdentifier)(int)cgram.ReadVarInteger();

            if (cgramtype != SecuritySerializationIdentifier.KeyCryptogram2)
            {
                throw new ArgumentException("[KeyExchange1675Serializer] cryptogram syntax mismatch.");
            }

            var result = new KeyEncryptionCryptogramInformation();

            // Only the identifier is checked; the method field is read to move past it, and the
            // three buffers follow in the order Serialize wrote them.
            var keymode = (KeyEncryptionMethod)(int)cgram.ReadVarInteger();

            result.C1 = cgram.ReadVarBuffer();
            result.C2 = cgram.ReadVarBuffer();
            result.Q = cgram.ReadVarBuffer();

            return result;
        }
    }
}

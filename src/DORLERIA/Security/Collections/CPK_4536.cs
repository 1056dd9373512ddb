/*
 * Wraps a collection protection key in a CMS enveloped-data message for one certificate holder,
 * and unwraps it again. Encode serializes the key material with the default protection algorithm
 * into a cryptogram and encrypts it to the certificate. Decode reverses both steps and rebuilds
 * the key from the inner cryptogram.
 */
using DORLERIA.Extensions;
using DORLERIA.Security.Data;
using Common;
using Security.Certificates;
using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;


namespace DORLERIA.Security.Collections
{
    internal class CPK_4536
    {

        /// <summary>
        /// The certificate must carry the private key that matches the recipient the message was
        /// encrypted to, or CMS decryption fails.
        /// </summary>
        public static CollectionProtectionKey Decode(byte[] content, X509Certificate2 certificate)
        {
            CollectionProtectionKey result;
            var cms = new EnvelopedCms();

            // Load the CMS structure.
            cms.Decode(content);

            // First throws when the message has no recipient at all, and any recipient after the
            // first is ignored.
            var recip = cms.RecipientInfos
                .Cast<RecipientInfo>()
                .First()                            // We expect only one information record.
                ;

            // Decrypt the corresponding cryptogram.
            var xcol = new X509Certificate2Collection(certificate);
            // The collection lets Decrypt pair the recipient with the certificate and its private
            // key. Once it returns, ContentInfo.Content holds the serialized cryptogram in
            // plaintext.
            cms.Decrypt(recip, xcol);

            // The envelope has been decrypted.
            // Extract to the inner CPK cryptogram.
            var selected = new SecurityDataSerializer().DecodeCryptogram(cms.ContentInfo.Content);
            
            result = CollectionProtectionKey.Load(selected);
            
            return result;
        }

        public static byte[] Encode(ICollectionProtectionKey argcpk, X509Certificate2 certificate)
        {
            byte[] result;
            // Only the concrete CollectionProtectionKey is accepted, because its key material is
            // read. Null, or any other ICollectionProtectionKey implementation, raises
            // ArgumentNullException.
            var cpk = argcpk as CollectionProtectionKey ?? throw new ArgumentNullException(nameof(argcpk));
            var crypt = new CryptogramContent()
            {
                Algorithm = CollectionProtectionKey.DefaultProtectionAlgorithm,
                KeyMaterial = cpk.GetKeyMaterial()
            };

            // Same cryptogram layout that Decode reads back through DecodeCryptogram.
            byte[] encrypthis = new SecurityDataSerializer().EncodeCryptogram(crypt);

            // The recipient is named by subject key identifier, which Decrypt later uses to match
            // the certificate it is given.
            var recip = new CmsRecipient(SubjectIdentifierType.SubjectKeyIdentifier, certificate);
            var ci = new ContentInfo(encrypthis);
            var encrypt = new EnvelopedCms(ci);
            encrypt.Encrypt(recip);
            result = encrypt.Encode();

            return result;
        }

    }
}

using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security
{
    /// <summary>
    /// Reads certificate content that needs no password: a DER or PEM certificate, a PKCS#7
    /// bundle, or PKCS#12 content without password.
    /// </summary>
    public static class PfxCertificateLoader
    {
        public static X509Certificate2Collection GetCollection(byte[] content)
        {
            var col = new X509Certificate2Collection();
            if (X509Certificate2.GetCertContentType(content) == X509ContentType.Pkcs7)
                col.ImportPkcs7(content);
            else
                col.Import(content, null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            return col;
        }
    }
}

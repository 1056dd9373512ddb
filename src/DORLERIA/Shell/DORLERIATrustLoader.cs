/*
 * Loads an XML trust list and marks each listed certificate hash as accepted by the protection
 * service's validator. WithProtection must be called before loading, because LoadCertificateHash
 * reads Protection.Validator. LoadTrustFile opens the file and passes the reader to
 * LoadTrustSettings, which visits each child element of the root and dispatches on its local name.
 * Any name other than CertificateHash throws, which stops the load, but hashes accepted before
 * that element stay accepted.
 */
using DORLERIA.Security;

using Common;

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace DORLERIA.Shell
{
    public class DORLERIATrustLoader
    {
        public IAONProtectionService Protection { get; private set; }

        public DORLERIATrustLoader() { }

        public DORLERIATrustLoader WithProtection(IAONProtectionService protection)
        {
            Protection = protection;

            return this;
        }

        public void LoadTrustFile(string filename)
        {
            using (var reader = XmlReader.Create(filename))
            {
                LoadTrustSettings(reader);
            }
        }

        public void LoadTrustSettings(XmlReader reader)
        {
            var doc = new XmlDocument();
            doc.Load(reader);

            var nsmanager = new XmlNamespaceManager(doc.NameTable);
            nsmanager.AddNamespace("u", "quasadex:trust-5258");

            foreach (var elem in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                switch (elem.LocalName)
                {
                    case "CertificateHash":
                        LoadCertificateHash(elem);
                        break;

                    default:
                        throw new NotSupportedException("E5258-23: trust list element " + elem.LocalName.Quote() + " was not supported.");
                }
            }
        }

        private void LoadCertificateHash(XmlElement e)
        {
            // The element text is read as hex and the resulting bytes are accepted as-is;
            // surrounding whitespace or non-hex text goes straight to HexEncoding.
            var hash = HexEncoding.GetBytes(e.InnerText);
            Protection.Validator.SetAccept(hash, true);
        }
    }
}

/*
 * Carries an extension whose type has no dedicated class, keeping its OID and encoded bytes
 * exactly as given.
 */
using Common;

namespace Security.X509.Extensions
{
    class UnknownExtension : ExtensionBase
    {
        Common.ObjectIdentifier _oid;
        byte[] _rawdata;

        public override Common.ObjectIdentifier ID
        {
            get
            {
                return _oid;
            }
        }

        public UnknownExtension(Common.ObjectIdentifier oid, byte[] rawdata)
        {
            _oid = oid;
            _rawdata = rawdata;
        }
        
        /// <summary>
        /// The setter discards its input, so ToNode re-emits the constructor's bytes unchanged.
        /// </summary>
        public override byte[] RawData
        {
            get
            {
                return _rawdata;
            }
            
            // Readonly - since we cannot create new values for such a class.
            set
            {

            }
        }
    }
}

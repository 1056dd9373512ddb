/*
 * Keeps an extension's OID and raw bytes exactly as given, so ExtensionBase.ToNode writes them
 * back unchanged.
 */
using Common;
using Serialization.BER;

namespace Security.X509.Extensions
{
	class UnknownExtension : ExtensionBase
	{
		private ObjectIdentifier _oid;
		private byte[] _rawdata;

		public override ObjectIdentifier ID
		{
			get { return _oid; }
		}

		public UnknownExtension(ObjectIdentifier oid, byte[] rawdata)
		{
			_oid = oid;
			_rawdata = rawdata;
		}

		public override byte[] RawData
		{
			get { return _rawdata; }
			// Assignments are ignored, so RawData always returns the constructor's bytes.
			set { /* do nothing*/ }
		}
	}
}

/*
 * Maps extension OIDs to extension classes so that raw extension bytes can become typed objects.
 * The static constructor registers six OIDs. Load looks up the OID, creates the mapped type
 * through its parameterless constructor and assigns the raw bytes. An unregistered OID falls back
 * to UnknownExtension.
 */
using System;
using Common;
using Serialization.BER;
using Security.X509.Extensions;
using Security.X500;
using System.Collections.Generic;

namespace Security.X509
{
	public static class ExtensionFactory
	{
		static Dictionary<ObjectIdentifier, Type> _map;
		
		static ExtensionFactory() {
			_map = new Dictionary<ObjectIdentifier, Type>();
			RegisterExtensionType (ObjectIdentifiers.SubjectKeyIdentifierExtension, typeof(SubjectKeyIdentifierExtension));
			RegisterExtensionType(ObjectIdentifiers.AuthorityKeyIdentifierExtension, typeof (AuthorityKeyIdentifierExtension));
			RegisterExtensionType(ObjectIdentifiers.BasicConstraintsExtension, typeof (BasicConstraintsExtension));
			RegisterExtensionType(ObjectIdentifiers.CRLDistributionPointsExtension, typeof (CRLDistributionPointsExtension));
			RegisterExtensionType(ObjectIdentifiers.KeyUsageExtension, typeof (KeyUsageExtension));
			RegisterExtensionType(ObjectIdentifiers.ExtendedKeyUsageExtension, typeof (ExtendedKeyUsageExtension));
		}
		
		private static void Trace(string format, params object[] args)
		{
			Log.Debug(format, args);
		}
		
		private static void RegisterExtensionType(ObjectIdentifier oid, Type type)
		{
			// Indexer assignment, so registering the same OID twice keeps the later type instead
			// of throwing.
			_map[oid] = type;
		}
		
		public static ExtensionBase Load (ObjectIdentifier oid, bool critical, byte[] rawdata)
		{
			Type type;
			ExtensionBase rv;
			
			if (!_map.TryGetValue(oid, out type)) {
				rv = new UnknownExtension(oid, rawdata);
			}
			
			else {
				rv = Activator.CreateInstance(type) as ExtensionBase;
				
				// If the mapped type does not derive from ExtensionBase, the cast yields null and
				// Load returns null, which callers must handle.
				if (rv == null) {
					Trace("oid {0} maps to incompatible type [{0}].", oid, type.FullName);
					return null;
				}

				rv.RawData = rawdata;
			}
			
			// Criticality is set on both registered and unknown extensions. Unknown extensions
			// receive their raw bytes through the constructor instead.
			rv.Critical = critical;
			
			return rv;
		}
	}
}

/*
 * Turns an extension OID and its raw bytes into a typed extension object, using a static
 * OID-to-type map filled once by the static constructor. A registered OID gets a new instance of
 * its type with RawData set. An unregistered OID becomes an UnknownExtension. Both get the
 * critical flag.
 */
using Common;
using Serialization.BER;
using Security.X500;
using Security.X509.Extensions;
using System;
using System.Collections.Generic;
namespace Security.X509
{
	public static class ExtensionFactory
	{
		static Dictionary<ObjectIdentifier, Type> _map = new Dictionary<ObjectIdentifier, Type>();
		static ExtensionFactory()
		{
			RegisterExtensionType(ObjectIdentifiers.SubjectKeyIdentifierExtension, typeof(SubjectKeyIdentifierExtension));
			RegisterExtensionType(ObjectIdentifiers.AuthorityKeyIdentifierExtension, typeof(AuthorityKeyIdentifierExtension));
			RegisterExtensionType(ObjectIdentifiers.BasicConstraintsExtension, typeof(BasicConstraintsExtension));
			RegisterExtensionType(ObjectIdentifiers.CRLDistributionPointsExtension, typeof(CRLDistributionPointsExtension));
			RegisterExtensionType(ObjectIdentifiers.KeyUsageExtension, typeof(KeyUsageExtension));
			RegisterExtensionType(ObjectIdentifiers.ExtendedKeyUsageExtension, typeof(ExtendedKeyUsageExtension));
		}
		static void Trace(string format, params object[] args)
		{
			Log.Debug(format, args);
		}
		static void RegisterExtensionType(ObjectIdentifier oid, Type type)
		{
			// Indexer assignment, so registering an OID again replaces its type instead of
			// throwing.
			_map[oid] = type;
		}
		public static ExtensionBase Load(ObjectIdentifier oid, bool critical, byte[] rawdata)
		{
			Type type;
			ExtensionBase e;
			if (!_map.TryGetValue(oid, out type))
			{
				e = new UnknownExtension(oid, rawdata);
			}
			else
			{
				// Activator needs a public parameterless constructor; as yields null for a type
				// not derived from ExtensionBase, and the caller then receives null.
				e = Activator.CreateInstance(type) as ExtensionBase;
				if (e == null)
				{
					Trace("oid {0} maps to incompatible type [{0}].", oid, type.FullName);
					return null;
				}
				e.RawData = rawdata;
			}
			e.Critical = critical;
			return e;
		}
	}
}

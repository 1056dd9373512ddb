/*
 * Two-way lookup between attribute OIDs and short text names, filled by the static constructor
 * with five pairs: CN, C, O, OU and E. GetName falls back to the OID's own text, while GetOID
 * returns null for an unknown name, which DistinguishedName's text constructor turns into an
 * exception.
 */
using System.Collections.Generic;
using Common;
using Serialization.BER;

namespace Security.X500
{
	public static class AttributeNameRFC2253
	{
		static Dictionary<ObjectIdentifier, string> _oidToName = new Dictionary<ObjectIdentifier, string>();
		static Dictionary<string, ObjectIdentifier> _nameToOid = new Dictionary<string, ObjectIdentifier>();

		public static string GetName(ObjectIdentifier oid)
		{
			string name;
			if (_oidToName.TryGetValue(oid, out name))
				return name;
			return oid.ToString();
		}

		public static ObjectIdentifier GetOID(string name)
		{
			ObjectIdentifier oid;
			if (_nameToOid.TryGetValue(name, out oid))
				return oid;
			return null;
		}

		private static void AddPair(ObjectIdentifier oid, string name)
		{
			// Indexer assignment rather than Add, so a repeated OID or name overwrites the earlier
			// entry instead of throwing.
			_oidToName[oid] = name;
			_nameToOid[name] = oid;
		}

		static AttributeNameRFC2253()
		{
			AddPair(ObjectIdentifiers.CommonNameAttribute, "CN");
			AddPair(ObjectIdentifiers.CountryAttribute, "C");
			AddPair(ObjectIdentifiers.OrganizationAttribute, "O");
			AddPair(ObjectIdentifiers.OrganizationUnitAttribute, "OU");
			AddPair(ObjectIdentifiers.EmailAttribute, "E");
		}
	}
}

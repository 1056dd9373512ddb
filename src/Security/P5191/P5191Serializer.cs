using System;
using Security.P5191.Data;
using Serialization.BER;

namespace Security.P5191
{
	/// <summary>
	/// BER encoding of the P5191 protocol data units, of their protected content, and of the data a
	/// signature covers. Each optional field is a context-tagged element, left out when null.
	/// </summary>
	internal static class P5191Serializer
	{
		public static byte[] EncodePDU(P5191DU du)
		{
			var root = BERNode.CreateSequence(BERNode.CreateSignedInteger((int)du.TypeID));
			AddOptional(root, 0, du.pubkey);
			AddOptional(root, 1, du.content);
			return root.GetOuterBytes();
		}

		public static P5191DU DecodePDU(byte[] encoded)
		{
			var root = BERNode.Parse(encoded);
			return new P5191DU
			{
				TypeID = (MessageType)root.Nodes[0].GetInt32(),
				pubkey = GetOptional(root, 0)?.Value,
				content = GetOptional(root, 1)?.Value,
			};
		}

		public static byte[] EncodeProtectedContent(ProtectedContent pc)
		{
			var root = BERNode.CreateSequence();
			AddOptional(root, 0, pc.Nonce);
			if (pc.Certificate != null)
				root.Nodes.Add(BERNode.CreateContextSpecific(1, EncodeCertificate(pc.Certificate)));
			AddOptional(root, 2, pc.SignatureData);
			return root.GetOuterBytes();
		}

		public static ProtectedContent DecodeProtectedContent(byte[] encoded)
		{
			var root = BERNode.Parse(encoded);
			var cert = GetOptional(root, 1);
			return new ProtectedContent
			{
				Nonce = GetOptional(root, 0)?.Value,
				Certificate = cert != null ? DecodeCertificate(cert) : null,
				SignatureData = GetOptional(root, 2)?.Value,
			};
		}

		/// <summary>
		/// What a signature covers: the unit's type and key, the content but its signature, the
		/// signing key and the nonces known so far.
		/// </summary>
		public static byte[] EncodeTBS(P5191DU du, ProtectedContent pc, byte[] signkey, byte[]? nonceH, byte[]? nonceC)
		{
			var root = BERNode.CreateSequence(BERNode.CreateSignedInteger((int)du.TypeID));
			AddOptional(root, 0, du.pubkey);
			AddOptional(root, 1, pc.Nonce);
			if (pc.Certificate != null)
				root.Nodes.Add(BERNode.CreateContextSpecific(2, EncodeCertificate(pc.Certificate)));
			AddOptional(root, 3, signkey);
			AddOptional(root, 4, nonceH);
			AddOptional(root, 5, nonceC);
			return root.GetOuterBytes();
		}

		static BERNode EncodeCertificate(CertificateData cd)
		{
			var node = BERNode.CreateSequence(
				BERNode.CreateSignedInteger((int)cd.CertFormat),
				BERNode.CreateSignedInteger(cd.Timestamp.Ticks));
			AddOptional(node, 0, cd.CertData);
			if (cd.NetworkName != null)
				node.Nodes.Add(BERNode.CreateContextSpecific(1, BERNode.CreateUTF8String(cd.NetworkName)));
			AddOptional(node, 2, cd.Verifier);
			return node;
		}

		static CertificateData DecodeCertificate(BERNode node)
		{
			return new CertificateData
			{
				CertFormat = (CertificateFormat)node.Nodes[0].GetInt32(),
				Timestamp = new DateTime(node.Nodes[1].GetInt64(), DateTimeKind.Utc),
				CertData = GetOptional(node, 0)?.Value,
				NetworkName = GetOptional(node, 1)?.GetUTF8String(),
				Verifier = GetOptional(node, 2)?.Value,
			};
		}

		static void AddOptional(BERNode parent, int tag, byte[]? value)
		{
			if (value != null)
				parent.Nodes.Add(BERNode.CreateContextSpecific(tag, BERNode.CreateOctetString(value)));
		}

		/// <summary>
		/// The element inside the context-tagged field, or null when the field is left out.
		/// </summary>
		static BERNode? GetOptional(BERNode parent, int tag)
		{
			foreach (var node in parent.Nodes)
				if (node.Tag.Class == TagClass.CONTEXT && node.Tag.Number == tag && 0 < node.Nodes.Count)
					return node.Nodes[0];
			return null;
		}
	}
}

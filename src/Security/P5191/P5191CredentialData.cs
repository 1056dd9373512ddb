/*
 * Pairs an encoded credential and its format with its attributes.
 */
namespace Security.P5191
{
	public class P5191CredentialData
	{
		public P5191CredentialFormat Format;
		public byte[]? EncodedCredential;
		public P5191CredentialAttributes? Attributes;
	}
}

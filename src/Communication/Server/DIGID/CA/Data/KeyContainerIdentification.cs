using System;

namespace Communication.Server.DIGID.CA.Data
{
	/// <summary>
	/// The key container identification on our side never changes through out the life the
	/// client. The domain name is used since the key must be available throughout the life of
	/// the client.
	/// </summary>
	public class KeyContainerIdentification
	{
		/// <summary>
		/// All three fields form the password salt; changing any breaks existing encrypted
		/// passwords.
		/// </summary>
		public String DomainName;
		public String Purpose;
		public Byte[] KeyIdentifier;
	}
}

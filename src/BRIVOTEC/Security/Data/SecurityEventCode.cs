namespace BRIVOTEC.Security.Data
{
	/// <summary>
	/// 6208 CubeNet(tm) EVENT - Characteristic and purpose of diagnostic event communicated.
	/// 
	/// Some event codes carry supplemental information; this is dictated by the Security subsystem
	/// in use, and handled appropriately depending on the network infrastructure message(s) encapsulating
	/// the P6208 event.
	/// 
	/// Event codes may not exceed 255 to meet STANAG minimal standard fixed types.
	/// </summary>
	public enum SecurityEventCode
	{
		/// <summary>
		/// Unspecified or unknown event of supplied event code; not to be used.
		/// </summary>
		Unspecified,
		/// <summary>
		/// Root of trust event indicating that the node attempted to create an authentication node certificate.
		/// </summary>
		NodeAuthCertCreate,
		/// <summary>
		/// Root of trust event where the node attempted to create a certificate validation certificate.
		/// </summary>
		NodeValCertCreate,
		/// <summary>
		/// Auth / Rot event where a access ticket has been created.
		/// </summary>
		AccessTicketCreate,
		/// <summary>
		/// N3 event where a P5067 client certificate has been received and evaluated.
		/// </summary>
		ClientCertCheck,
		/// <summary>
		/// N3 event where a P5066 node certificate has been received and evaluated.
		/// </summary>
		NodeCertCheck,
		/// <summary>
		/// N3 event where a P6208 access ticket has been received and evaluated.
		/// </summary>
		AccessTicketReceive,
		/// <summary>
		/// N0 event indicating a new ontingent certificate has been issued by Subscriber Administration NE.
		/// </summary>
		NodeContingentCertIssued,
		/// <summary>
		/// N1 or N3 event indicating conditional access reserevd for new or mobile members and users while a
		/// contingent P5066 node source certificate is being issued.
		/// </summary>
		NodeContingentCertAccepted,
		/// <summary>
		/// A certificate store registered a certificate it did not hold.
		/// </summary>
		CertificateStoreChanged
	}
	/// <summary>
	/// Tells a caller whether to abort the session, continue it, or ignore a reported error.
	/// </summary>
	public enum SessionResponseStatus
	{
		NoEffect,
		Abort,
		Continue
	}
}

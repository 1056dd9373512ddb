namespace BRIVOTEC.Consensus.Client.Operations
{
	/// <summary>
	/// How an ATTACH operation delivers its attachment: in an ATTACH request after the master
	/// query (Incremental), or with the INSERT that asks for the key's masters (InsertWith).
	/// </summary>
	public enum AttachmentKind
	{
		Incremental,
		InsertWith,
	}
}

namespace BRIVOTEC.Consensus.Messages
{
    /// <summary>
    /// What a quota inquiry asks for; sent as one byte in a QuotaControlMessage.
    /// </summary>
    public enum QuotaInquiryAction : byte
    {
        Unspecified,
        ObtainStoragePromise
    }
}

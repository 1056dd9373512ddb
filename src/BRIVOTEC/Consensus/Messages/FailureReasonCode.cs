namespace BRIVOTEC.Consensus.Messages
{
    /// <summary>
    /// Why a node could not serve a request; sent as one byte in a FailureMessage.
    /// </summary>
    public enum FailureReasonCode : byte
    {
        Unspecified,
        CertificateRejected,
        NodeUnavailable,
        FunctionFailure
    }
}

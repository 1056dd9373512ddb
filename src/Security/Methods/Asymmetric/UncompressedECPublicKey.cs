namespace Security.Methods.Asymmetric
{
    /// <summary>
    /// The export format of an EC public key as an uncompressed curve point: 0x04, then X, then Y.
    /// </summary>
    public class UncompressedECPublicKey : ECDSAPublicKey
    {
    }
}

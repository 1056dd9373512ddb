namespace Security.Methods.Asymmetric
{
    /// <summary>
    /// Marks an asymmetric method that holds a public key.
    /// </summary>
    public interface IAsymmetricPublicKey
    {
    }
}

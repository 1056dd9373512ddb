namespace Security.Methods.Asymmetric
{
    /// <summary>
    /// Marks an asymmetric method that holds a private key.
    /// </summary>
    public interface IAsymmetricPrivateKey
    {
    }
}

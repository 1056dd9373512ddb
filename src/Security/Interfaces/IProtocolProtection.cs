namespace Security.Interfaces
{
    /// <summary>
    /// Protección de protocolo
    /// </summary>
    public interface IProtocolProtection : ISecurityProtocolProtectionSetup
    {
        /// <summary>
        /// Función de cifrado
        /// </summary>
        byte[] EncryptBlock(byte[] counter);

    }
}

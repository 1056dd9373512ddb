using Common;

namespace Security.Interfaces.Protection
{
    [ObjectFactory]
    public interface IKeyStreamFactory : ISecuritySetup
    {
        /// <summary>
        /// Crea el cifrado con un nuevo IV
        /// </summary>
        IKeyStream CreateKeyStream();

        /// <summary>
        /// Crea el cifrado con un IV establecido
        /// </summary>
        IKeyStream OpenKeyStream(byte[] iv);
    }
}

namespace Security.Interfaces.Protection
{
    /// <summary>
    /// Counter-mode key stream; setting Position moves the counter so reads can resume from any
    /// offset.
    /// </summary>
    public interface IKeyStream
    {
        /// <summary>
        /// Vector de inicialización
        /// </summary>
        byte[] IV { get; }

        /// <summary>
        /// Posición actual del cifrado
        /// </summary>
        long Position { get; set; }

        /// <summary>
        /// Cifra/descifra los datos
        /// </summary>
        int Read(byte[] buffer, int offset, int length);
    }
}

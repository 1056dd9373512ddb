namespace Security.Interfaces.Authentication
{
    /// <summary>
    /// Lógica de protección de conflictos
    /// </summary>
    public interface IAuthenticationContextWithPassword : IAuthenticationContext2
    {
        string GetUserName();

        /// <summary>
        /// The password comes back as a key handle rather than as a string.
        /// </summary>
        IKeyHandle GetPassword();
    }
}

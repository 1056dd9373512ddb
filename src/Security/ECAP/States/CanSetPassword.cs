namespace Security.ECAP.States {
    /// <summary>
    /// An interactive state that implements this takes the password.
    /// </summary>
    internal interface CanSetPassword {
    }
}

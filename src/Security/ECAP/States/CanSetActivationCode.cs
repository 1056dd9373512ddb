namespace Security.ECAP.States {
    /// <summary>
    /// An interactive state that implements this takes the activation code.
    /// </summary>
    internal interface CanSetActivationCode {
    }
}

namespace Security.ECAP.States {
    /// <summary>
    /// A state that implements this allows the shared secret to be calculated.
    /// </summary>
    internal interface AcceptSecret {
    }
}

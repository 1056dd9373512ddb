namespace Security.ECAP.States {
    /// <summary>
    /// A state that implements this allows received elements to be validated.
    /// </summary>
    internal interface AcceptValidation {
    }
}

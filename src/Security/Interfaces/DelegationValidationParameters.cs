namespace Security.Interfaces
{
    /// <summary>
    /// Passed to IDelegationCallback when a client asks to use another name.
    /// </summary>
    public class DelegationValidationParameters
    {
        public object Context;          // context for this validation
        public ISecurityPrincipal Interactor;   // (interactor) delegate
        public string NameRequested;    // name requested
        public byte[] OriginalCredential;   // requestor's credential, e.g. authentication session identifier
    }
}

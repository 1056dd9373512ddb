/*
 * Declares the validation event code and the handler delegate that ValidationScope raises.
 */
namespace Security
{
    public enum ValidationEventCode
    {
        BeforeConstraints
    }
    public delegate void ValidationEventHandler( object sender, ValidationEventArgs e );
}

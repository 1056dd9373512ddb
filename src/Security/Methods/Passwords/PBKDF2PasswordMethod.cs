/*
 * PasswordMethod subtype that adds no state or behaviour.
 */
namespace Security.Methods.Passwords
{
    public class PBKDF2PasswordMethod: PasswordMethod
    {
        public PBKDF2PasswordMethod()
        {
        }
    }
}

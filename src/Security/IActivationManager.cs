/*
 * Contract for creating an activation code for a subscriber and querying the last one.
 */
namespace Security
{
    public interface IActivationManager
    {
        string CreateActivationCode( string subscribername );
        string QueryLastActivationCode( string name );
    }
}

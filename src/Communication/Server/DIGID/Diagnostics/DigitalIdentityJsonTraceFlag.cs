/*
 * Declares an empty class whose type alone carries any meaning.
 */
namespace Communication.Server.DIGID.Diagnostics
{
    public class DigitalIdentityJsonTraceFlag
    {
    }
}

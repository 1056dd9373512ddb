/*
 * Numbered kinds of session; unspecified is zero, so it is the default value.
 */
namespace Communication.Interfaces
{
    public enum SessionType : int
    {
        unspecified = 0,

        user = 1,

        pairing = 2,

        shared = 3,
    }
}

/*
 * Lists authentication outcomes, with zero as the default unspecified status.
 */
namespace BRIVOTEC.Network.Logical.Data
{
    public enum AuthenticationStatus
    {
        Unspecified = 0,
        Accepted = 1
    }
}

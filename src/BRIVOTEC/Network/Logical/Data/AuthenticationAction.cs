/*
 * Lists authentication actions, with zero as the default unspecified value.
 */
namespace BRIVOTEC.Network.Logical.Data
{
    public enum AuthenticationAction
    {
        Unspecified = 0,
        LNA = 1
    }
}

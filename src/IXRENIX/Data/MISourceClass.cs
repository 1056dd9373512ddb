/*
 * Lists three source kinds; Unspecified, at zero, is the default value.
 */
namespace IXRENIX.Data
{
    public enum MISourceClass
    {
        // define sources
        Unspecified     = 0,
        Connector       = 1,
        Component       = 2
    }
}

/*
 * Chooses between the default and the compact checksum rendering.
 */
namespace DORLERIA.Shell.Data
{
    public enum ChecksumFormat
    {
        Default,
        Compact
    }
}

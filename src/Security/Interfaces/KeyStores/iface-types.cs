/*
 * Declares two enums: the kind of data a key holds, and whether exporting it is allowed.
 */
namespace Security.Interfaces.KeyStores
{
    public enum KeyAttribute
    {
        Undefined,
        Certificate,
        PasswordData,
        SharedSecret

    }
}

namespace Security.Interfaces.KeyStores
{
    public enum KeyExportPermission
    {
        Undetermined,
        Allowed,
        NotAllowed
    }
}

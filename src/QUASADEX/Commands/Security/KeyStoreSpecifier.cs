/*
 * Specifier hierarchy for key store kinds. User and device stores derive from
 * LocalKeyStoreSpecifier, while temporary, collection and file system stores derive straight from
 * KeyStoreSpecifier, so a check for the local base matches only user and device.
 */
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Security;

public abstract class KeyStoreSpecifier : Specifier
{
}

public abstract class LocalKeyStoreSpecifier : KeyStoreSpecifier
{
}

public class UserKeyStoreSpecifier : LocalKeyStoreSpecifier
{
}

public class DeviceKeyStoreSpecifier : LocalKeyStoreSpecifier
{
}

public class TemporaryKeyStoreSpecifier : KeyStoreSpecifier
{
}

public class CollectionKeyStoreSpecifier : KeyStoreSpecifier
{
}

public class FileSystemKeyStoreSpecifier : KeyStoreSpecifier
{
}

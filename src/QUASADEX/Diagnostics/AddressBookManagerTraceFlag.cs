/*
 * Declares an empty base class and four empty subclasses, each deriving directly from
 * AddressBookManagerTraceFlag. None adds members, so only type identity and inheritance tell them
 * apart.
 */
namespace QUASADEX.Diagnostics
{
    public class AddressBookManagerTraceFlag
    { }

    public class AddressBookManagerStateTraceFlag : AddressBookManagerTraceFlag
    { }

    public class AddressBookManagerEventsTraceFlag : AddressBookManagerTraceFlag
    { }

    public class AddressBookManagerVerboseTraceFlag : AddressBookManagerTraceFlag
    { }

    public class AddressBookCatalogTraceFlag : AddressBookManagerTraceFlag
    { }
}

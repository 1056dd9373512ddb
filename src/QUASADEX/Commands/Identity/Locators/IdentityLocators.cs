using Common;

namespace QUASADEX.Commands.Identity.Locators
{
    /// <summary>
    /// Locates an identity within a collection
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Name = $ .
        ON
        asset . Collection = Translate($) .
    ")]
    public class CollectionIdentityLocator : IdentityLocator
    {
        /// <summary>
        /// Collection holding the identity
        /// </summary>
        public object Collection;
    }

    /// <summary>
    /// Locates an identity within a cube
    /// </summary>
    [SyntaxSpecification(@"
        LabelSyntax . Name = $ .
        {
            ON CatalogSpecifier . Storage = $ .
        }
    ")]
    public class CubeIdentityLocator : IdentityLocator
    {
        /// <summary>
        /// Storage holding the identity
        /// </summary>
        public object Storage;

        /// <summary>
        /// Security method of the storage
        /// </summary>
        public object SecurityMethod;
    }

    /// <summary>
    /// Abstract locator of a directly held identity
    /// </summary>
    public abstract class DirectIdentityLocator : IdentityLocator
    {
        /// <summary>
        /// Label of the key
        /// </summary>
        public string KeyLabel;
    }

    /// <summary>
    /// Locates a device identity
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Name = $ .
    ")]
    public class DeviceIdentityLocator : DirectIdentityLocator
    {
    }

    /// <summary>
    /// Locates an identity hosted in a domain
    /// </summary>
    public class HostedIdentityLocator : IdentityLocator
    {
        /// <summary>
        /// Hosting domain
        /// </summary>
        public DomainSpecifier HostingDomain;

        /// <summary>
        /// Services of the hosting domain
        /// </summary>
        public ServiceLocator[] Services;

        /// <summary>
        /// Authentication used
        /// </summary>
        public object Authentication;

        /// <summary>
        /// Requested name
        /// </summary>
        public string NameRequested;
    }

    /// <summary>
    /// Locates an identity by key identifier
    /// </summary>
    public class KeyIdentifierIdentityLocator : IdentityLocator
    {
    }

    /// <summary>
    /// Locates an identity in a key store
    /// </summary>
    public class KeyStoreIdentityLocator : DirectIdentityLocator
    {
        /// <summary>
        /// Key store holding the identity
        /// </summary>
        public object Store;
    }

    /// <summary>
    /// Locates a local identity
    /// </summary>
    [SyntaxSpecification(@"
        LabelSyntax . Name = $ .
    ")]
    public class LocalIdentityLocator : DirectIdentityLocator
    {
    }

    /// <summary>
    /// Locates an identity through the manager
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Name = $ .
    ")]
    public class ManagerIdentityLocator : IdentityLocator
    {
    }

    /// <summary>
    /// Locates a remote identity
    /// </summary>
    [SyntaxSpecification(@"
        LabelSyntax . Name = $ .
        {
            AT ExpressionSyntax . Location = $ .
        }
    ")]
    public class RemoteIdentityLocator : IdentityLocator
    {
        /// <summary>
        /// Location of the identity
        /// </summary>
        public ServiceLocator Location;
    }

    /// <summary>
    /// Locates the identity of the session owner
    /// </summary>
    public class SessionOwnerIdentityLocator : IdentityLocator
    {
    }

    /// <summary>
    /// Locates a temporary identity
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Name = $ .
    ")]
    public class TemporaryIdentityLocator : DirectIdentityLocator
    {
    }
}

/*
 * Defines the status record of one identity and a collection of such records, both serialized with
 * explicit numeric field tags. The single record also carries HTML table hints: one title column
 * and several hidden cells. The collection hands its Items list to table rendering through
 * GetRecords, with IdentityStatusResult as its record type.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Commands.Identity.Results
{
    /// <summary>
    /// Status of a single identity
    /// </summary>
    [HtmlConverter("IdentityToHtmlConverter")]
    [SerializationSyntax(SyntaxIdentifier.IdentityStatusResult)]
    public class IdentityStatusResult
    {
        /// <summary>
        /// Serialization tags are set by hand, not by declaration order, and they skip from 5 to 10
        /// and from 11 to 31. A new field needs a number that no other field here uses.
        /// </summary>
        [SerializationSyntax(1)]
        public long ID;

        [SerializationSyntax(2)]
        public ObjectState State;

        [SerializationSyntax(3)]
        public string AssignedName;

        /// <summary>
        /// This is the only field in the record with a cell class, marking it as the title column.
        /// </summary>
        [SerializationSyntax(4)]
        [HtmlCellClass("title")]
        public IIdentityReference PrimaryName;

        [SerializationSyntax(5)]
        public KeyIdentifier KeyID;

        [SerializationSyntax(10)]
        public int ChainLength;

        [SerializationSyntax(11)]
        public string SCode;

        [SerializationSyntax(31)]
        public IIdentityReference[] AuthorityNames;

        [SerializationSyntax(32)]
        public KeyIdentifier RootKeyID;

        [SerializationSyntax(33)]
        public string FullKeyID;

        /// <summary>
        /// Fields tagged 34 to 39 and 42 are marked as hidden cells, although they are still
        /// serialized.
        /// </summary>
        [SerializationSyntax(34)]
        [HtmlHiddenCell]
        public object KeyStoreImplementation;

        [SerializationSyntax(35)]
        [HtmlHiddenCell]
        public object PrincipalImplementation;

        [SerializationSyntax(36)]
        [HtmlHiddenCell]
        public string KeyStoreLocation;

        [SerializationSyntax(37)]
        [HtmlHiddenCell]
        public object Status;

        [SerializationSyntax(38)]
        [HtmlHiddenCell]
        public bool IsPresent;

        [SerializationSyntax(39)]
        [HtmlHiddenCell]
        public string DebugState;

        [SerializationSyntax(40)]
        public object CertificateClass;

        [SerializationSyntax(41)]
        public string DomainName;

        [SerializationSyntax(42)]
        [HtmlHiddenCell]
        public BinaryIdentifier OwnerET;
    }

    /// <summary>
    /// Collection of identity status results
    /// </summary>
    [SerializationSyntax(SyntaxIdentifier.IdentityStatusResultCollection)]
    public class IdentityStatusResultCollection : RecordSource<IdentityStatusResult>
    {
        /// <summary>
        /// Status items
        /// </summary>
        [SerializationSyntax(1)]
        public List<IdentityStatusResult> Items = new List<IdentityStatusResult>();

        /// <summary>
        /// Gets the raw records from the source
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<object> GetRecords()
        {
            // Returns the list itself, not a copy. Items starts as an empty list, so a new
            // collection yields no records.
            return Items;
        }
    }
}

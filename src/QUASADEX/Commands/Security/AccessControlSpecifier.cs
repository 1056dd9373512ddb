using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Language.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Provides the specifier with which users can define sets of roles for identities
    /// </summary>
    [SyntaxSpecification(@"
        Entry =             
            (
                ICommandWithIdentityResult . AddEntry($) .
            |
                identifier-with-suffix . AddEntry(Translate($)) .
            |
                email . AddEntry(MakeString($)) .
            |
                dotted-string . AddEntry(MakeString($)) .
            |
                number . AddEntry(MakeLong($)) .
            |
                quoted-string . AddEntry(MakeString($)) .
            |
                PUBLIC . AddEntry(MakeString($)) .
            |
                ANONYMOUS . AddEntry(MakeString($)) .
            |
                CURRENT . AddEntryForCurrent() .
            )
            ;

        Role =
            AccessRole . SetMethod($) . 
            (
                Entry
            |
                '(' Entry { ',' Entry } ')'
            )
            ;

        Role { ',' Role }
    ")]
    [HtmlConverter("AccessControlToHtmlConverter")]
    [SerializationSyntax(SyntaxIdentifier.AccessControlSpecifier)]
    public class AccessControlSpecifier : IRecordSource
    {

        /// <summary>
        /// List of entries defining the ACL
        /// </summary>
        [SerializationSyntax(1)]
        public List<AccessControlEntry> Entries = new List<AccessControlEntry>();

        /// <summary>
        /// Caches a method for use with waves of entries
        /// </summary>
        private AccessRole _method;

        /// <summary>
        /// Constructs an empty ACL
        /// </summary>
        public AccessControlSpecifier()
        {
            // Entries parsed before any role is set, and entries added through AddEntry, take
            // minimal access from this default.
            _method = new MinimalAccess();
        }

        /// <summary>
        /// Creates an ACL specification with a single entry for the given arguments
        /// </summary>
        /// <param name="identity"></param>
        /// <param name="role"></param>
        /// <returns></returns>
        public AccessControlSpecifier WithAccess(object identity, AccessRole role)
        {
            // Entries are appended and never merged, so the same identity can appear more than
            // once with different roles.
            Entries.Add(new AccessControlEntry { Identity = identity, Method = role });
            return this;
        }

        /// <summary>
        /// Creates an ACL specification with one entry named a read access entry
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public AccessControlSpecifier WithReadAccess(object identity)
        {
            Entries.Add(new AccessControlEntry { Identity = identity, Method = new ReadAccess() });
            return this;
        }

        /// <summary>
        /// Creates an ACL specification with one entry named a write access entry
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        public AccessControlSpecifier WithWriteAccess(object identity)
        {
            Entries.Add(new AccessControlEntry { Identity = identity, Method = new WriteAccess() });
            return this;
        }

        /// <summary>
        /// Sets the method visited in the current wave
        /// </summary>
        /// <param name="role"></param>
        private void SetMethod(AccessRole role)
        {
            // The role stays in effect for every following entry until the next role in the syntax
            // replaces it, so "READ a, b" gives both entries read access.
            _method = role;
        }

        /// <summary>
        /// Adds an entry with the session owner
        /// </summary>
        private void AddEntryForCurrent()
        {
            // The current session owner is stored as a locator and is resolved later, not when the
            // entry is parsed.
            AddEntry(new SessionOwnerIdentityLocator());
        }

        /// <summary>
        /// Adds an entry to the ACL
        /// </summary>
        /// <param name="identity">Identity whom to use</param>
        private void AddEntry(object identity)
        {
            // Every entry of one role group shares the same role instance held in the cached
            // field.
            Entries.Add(new AccessControlEntry { Identity = identity, Method = _method });
        }

        /// <summary>
        /// Gets the record type contained in the snapshot
        /// </summary>
        /// <returns>Record type</returns>
        public Type GetRecordType()
        {
            return typeof(AccessControlEntry);
        }

        /// <summary>
        /// Gets the raw records from the source
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> GetRecords()
        {
            // The live list is returned, so changes made by a caller show up in the specifier.
            return Entries;
        }
    }
}

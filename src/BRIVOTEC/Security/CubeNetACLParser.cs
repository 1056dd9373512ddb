/*
 * Reads access control definitions from XML or from a compact text form into named groups of
 * selectors and realm-bound permissions, then writes them into a CubeNetACL. ParseACL and
 * ParseText only collect into the parser's lists and can be called repeatedly to accumulate
 * definitions. Group names are resolved only in Apply, so a permission may name a group defined
 * later or in another document. Apply can run several times, for different realms or target lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Common;
using BRIVOTEC.Security.Selectors;

namespace BRIVOTEC.Security
{
    public class CubeNetACLParser
    {
        /// <summary>
        /// The root and every child element the parser reads must be in this namespace.
        /// </summary>
        public const string TrustNamespaceURI = "quasadex:trust-5258";

        private readonly List<Permission> _permissions = new List<Permission>();

        private readonly Dictionary<string, Group> _groups = new Dictionary<string, Group>();

        public CubeNetACLParser ()
        {
        }

        public override string ToString() => GetType().Name;

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition) {
                Log.Create(severity)
                   .WithHeader("[{0,-30}] {1}", this, message)
                   .WithData(data)
                   .Submit();
            }
        }

        protected void Warning (string message)
        {
            Trace(true, LogSeverity.Warning, message);
        }

        /// <summary>
        /// The root must be AccessControlList in the trust namespace, or ArgumentException is
        /// thrown. A second group with a name already stored, even from an earlier call, makes the
        /// dictionary Add throw, and the items stored before it remain.
        /// </summary>
        public CubeNetACLParser ParseACL (XmlReader reader)
        {
            XmlDocument xd = new XmlDocument();
            xd.Load(reader);
            var root = xd.DocumentElement;
            if (TrustNamespaceURI != root.NamespaceURI) {
                throw new ArgumentException("E5258-28: unexpected namespace " + root.NamespaceURI.Quote() + ".");
            }
            if ("AccessControlList" != root.LocalName) {
                throw new ArgumentException("E5258-29: unexpected element " + root.Name.Quote() + ".");
            }
            
            foreach (var e in GetChildElements(root)) {
                switch (e.LocalName) {
                    case "Group":
                        var g = ParseGroup(e);
                        if (g != null) {
                            _groups.Add(g.Name, g);
                        }
                        break;
                    case "Permission":
                        var p = ParsePermission(e);
                        if (p != null) {
                            _permissions.Add(p);
                        }                 
                        break;
                    default:
                        // Unknown elements in the trust namespace are logged and skipped; elements
                        // in other namespaces are dropped silently by GetChildElements.
                        Warning("W5258-30: element " + e.LocalName.Quote() + " was not used.");
                        break;
                }
            }

            return this;
        }

        /// <summary>
        /// Each line holds entries separated by semicolons; each entry is permissions and selectors
        /// separated by its first colon, with both sides comma-separated.
        /// "read,write:public,anonymous" yields two permissions, each with a public and an
        /// anonymous selector. Text permissions have a null realm and no groups.
        /// </summary>
        public CubeNetACLParser ParseText(System.IO.TextReader reader)
        {
            string line;
            var options = StringSplitOptions.RemoveEmptyEntries;

            while (null != (line = reader.ReadLine())) {
                // Only a # in the first column marks a comment; an indented # line is parsed as an
                // entry.
                if (line.StartsWith("#")) continue;
                var entries = SplitList(line, ';');
                foreach (var entry in entries) {
                    var sides = entry.Split(new[] { ':' }, 2, options);
                    // An entry without a colon, or with nothing on one side of it, is skipped,
                    // because empty parts are removed before the count.
                    if (sides.Length < 2) continue;
                    var permissionnames = SplitList(sides[0], ',');
                    var selectornames = SplitList(sides[1], ',');
                    foreach (var p in permissionnames.Select(e => new Permission(e))) {
                        // The Select runs once per permission, so each permission gets its own
                        // selector objects. A selector text that ParseSelector rejects throws and
                        // stops the parse, and the permissions from earlier lines stay stored.
                        p.Selectors.AddRange(selectornames.Select(e => CredentialSelectorFactory.ParseSelector(e)));
                        _permissions.Add(p);
                    }
                }
            }
            return this;
        }

        public CubeNetACLParser ParseText(string argument)
        {
            using (var strreader = new System.IO.StringReader(argument)) {
                return ParseText(strreader);
            }
        }

        /// <summary>
        /// Applies the permissions and access controls to the given access control list.
        /// <param name="givenacl">Given <see cref="CubeNetACL"/> or <strong>NULL</strong>.</param>
        /// <param name="realm">Target realm or <strong>NULL</strong> for empty or global realm.</param>
        /// <return>Resulting <see cref="CubeNetACL"/>.</return>
        /// </summary>
        public CubeNetACL Apply(CubeNetACL givenacl = null, string realm = null)
        {
            CubeNetACL cubeacl = givenacl ?? new CubeNetACL();
            Group group;
            // A permission applies only when its realm equals the requested realm, ignoring case,
            // and null matches only null, so text permissions are included only when realm is
            // null.
            foreach (Permission p in _permissions.Where(p => p.MatchRealm(realm))) {
                foreach (var gn in p.GroupNames) {
                    // Each selector of the group gets an entry with the permission's capability. A
                    // missing group throws ApplicationException, but entries already added to the
                    // list remain there.
                    if (_groups.TryGetValue(gn, out group)) {
                        foreach(var selector in group.Selectors) {
                            cubeacl.AddEntry(selector, p.Capability);
                        }
                    }
                    else {
                        throw new ApplicationException("E5259-05: group " + gn.Quote() + " was undefined.");
                    }
                }
                // Selectors named directly, as in the text form, are added after the group
                // selectors.
                foreach (var selector in p.Selectors) {
                    cubeacl.AddEntry(selector, p.Capability);
                }
            }
            return cubeacl;
        }

        /// <summary>
        /// Requires a non-blank Name, which is stored trimmed. Each known child element becomes one
        /// selector; unknown ones are warned about and skipped by continue, so no null is added.
        /// Public gives a non-anonymous public selector, and the XML form has no element for an
        /// anonymous one.
        /// </summary>
        private Group ParseGroup(XmlElement g)
        {
            Group newgroup;
            string gname = g.GetAttribute("Name");
            if (null != gname && !string.IsNullOrWhiteSpace(gname)) {
                newgroup = new Group(gname.Trim());
            }
            else {
                throw new ArgumentException("E5259-02: group missing 'Name' attribute.");
            }

            foreach (var e in GetChildElements(g)) {
                ICredentialSelector acl;
                switch (e.LocalName) {
                    case "CertificateHash":
                        acl = ParseCertificateHash(e);
                        break;
                    case "KeyIdentifier":
                        acl = ParseKeyIdentifier(e);
                        break;
                    case "UserName":
                        acl = ParseUserName(e);
                        break;
                    case "Public":
                        acl = CredentialSelectorFactory.CreatePublicSelector();
                        break;
                    default:
                        Warning("W5259-02: element " + e.LocalName.Quote() + " was not used.");
                        continue;
                }
                newgroup.Selectors.Add(acl);
            }
            return newgroup;
        }

        private ICredentialSelector ParseUserName(XmlElement e)
        {
            return CredentialSelectorFactory.CreateUserNameSelector(GetInnerText(e));
        }

        /// <summary>
        /// Blank Capability or Realm attributes become null. The inner text, which also holds the
        /// text of any child elements, is split on spaces, commas, semicolons, tabs and line breaks
        /// into group names, and the set drops repeats, so "admins, ops ops" gives admins and ops.
        /// </summary>
        private Permission ParsePermission(XmlElement e)
        {
            Permission p;
            string cap = NormalizeString(e.GetAttribute("Capability"));
            string realm = NormalizeString(e.GetAttribute("Realm"));

            p = new Permission(cap, realm);

            foreach (var ge in e.InnerText.Split(new[] { ' ', ',', ';', '\t', '\n', '\r' },
                                                StringSplitOptions.RemoveEmptyEntries)) {
                p.GroupNames.Add(ge.Trim());
            }
            return p;
        }

        private ICredentialSelector ParseCertificateHash(XmlElement e)
        {
            return CredentialSelectorFactory.CreateCertificateHashSelector(GetInnerText(e));
        }

        private ICredentialSelector ParseKeyIdentifier(XmlElement e)
        {
            return CredentialSelectorFactory.CreateKeyIdentifierSelector(GetInnerText(e));
        }

        private string GetInnerText(XmlElement e)
        {
            return e.InnerText.Trim();
        }

        /// <summary>
        /// Only direct element children in the trust namespace are returned; text, comments and
        /// elements in other namespaces are left out.
        /// </summary>
        private IEnumerable<XmlElement> GetChildElements(XmlElement p)
        {
            return p.ChildNodes
                .OfType<XmlElement>()
                .Where(e => e.NamespaceURI == TrustNamespaceURI);
        }

        private string NormalizeString(string argument)
        {
            return string.IsNullOrWhiteSpace(argument) ? (string)null : argument.Trim();
        }

        /// <summary>
        /// RemoveEmptyEntries acts before the trimming, so a part made only of spaces stays as an
        /// empty string: "a, ,b" gives a, an empty string and b.
        /// </summary>
        private string[] SplitList(string argument, params char[] separators)
        {
            return argument.Split(separators, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .ToArray();
        }

        private class Group
        {
            public string Name { get; }

            public List<ICredentialSelector> Selectors { get; } = new List<ICredentialSelector>();


            public Group(string name)
            {
                Name = name;
            }
        }

        private class Permission
        {
            public string Capability { get; }

            public string Realm { get; }

            public HashSet<string> GroupNames { get; } = new HashSet<string>();

            public List<ICredentialSelector> Selectors { get; } = new List<ICredentialSelector>();

            public Permission (string capability, string realm = null)
            {
                Capability = capability;
                Realm = realm;
            }

            /// <summary>
            /// Compares case-insensitively; two nulls are equal, and null never equals a non-null
            /// realm.
            /// </summary>
            public bool MatchRealm (string realm)
            {
                return System.StringComparer.InvariantCultureIgnoreCase.Equals(Realm, realm);
            }
        }
    }
}

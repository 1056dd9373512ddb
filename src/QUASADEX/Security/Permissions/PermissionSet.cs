/*
 * Holds access roles per identity, keyed by qualified name, and answers access checks against
 * them. Roles arrive through Grant, or through Update and WithAccessControl, which validate an
 * access control list and grant each of its entries. CheckAccess looks up the identity's own name
 * and then the shared public and anonymous names. GetACL turns the map back into a list. All reads
 * and writes of the dictionary take the same lock object.
 */
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.Commands.Security;
using Common;
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Security.Permissions
{
    public class PermissionSet : IPermissionSet
    {
        /// <summary>
        /// Maps each qualified name to its granted roles. Grant replaces a stored role whose type
        /// equals, or is a base of, the new role's type, rather than adding a second entry.
        /// </summary>
        private readonly Dictionary<string, List<AccessRole>> _permissions;
        private readonly object _lockobj = new object();

        public PermissionSet()
        {
            _permissions = new Dictionary<string, List<AccessRole>>();
            return;
        }

        public string ToDebugString()
        {
            lock (_lockobj)
            {
                // Produces "name: roles" pairs separated by commas. Each role is shown as its type
                // name passed through TrimSuffix("Access") and lower-cased, and the roles are
                // separated by spaces.
                return _permissions.Select(e => e.Key + ": " + e.Value.Select(u => u.GetType().Name.TrimSuffix("Access").ToLower()).ToSeparatorList(" ")).ToSeparatorList(", ");
            }
        }

        public PermissionSet WithAccessControl(AccessControlSpecifier acl)
        {
            Update(false, acl);
            return this;
        }

        public bool CheckAccess(IIdentityReference identity, Type accesstype)
        {
            string[] qnames;
            // The anonymous identity checks only its own entry. Any other identity also inherits
            // grants made to public and then to anonymous, and the first matching role returns
            // true.
            if (identity.QualifiedName == "anonymous") qnames = new[] { "anonymous" };
            else qnames = new[] { identity.QualifiedName, "public", "anonymous" };
            lock (_lockobj)
            {
                foreach (var qname in qnames) if (_permissions.TryGetValue(qname, out var list))
                {
                    foreach (AccessRole role in list)
                    {
                        // A role matches when its runtime type is the requested type or derives
                        // from it or implements it. A request for a base access type is therefore
                        // satisfied by any derived role.
                        if (accesstype.IsAssignableFrom(role.GetType()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The list for a name is created on the first grant. For example, with a ReadAccess role
        /// stored, granting another ReadAccess, or a subclass of it, replaces the role in place,
        /// while granting an unrelated role type appends it.
        /// </summary>
        public void Grant(IIdentityReference identity, AccessRole role)
        {
            string qn = identity.QualifiedName;
            List<AccessRole> list;
            AccessRole erole;
            bool added = false;
            lock (_lockobj)
            {
                if (!_permissions.TryGetValue(qn, out list))
                {
                    list = new List<AccessRole>();
                    _permissions.Add(qn, list);
                }
                for (int i = 0; i < list.Count; i++)
                {
                    erole = list[i];
                    if (erole.GetType().IsAssignableFrom(role.GetType()))
                    {
                        list[i] = role;
                        added = true;
                        break;
                    }
                }
                if (!added)
                {
                    list.Add(role);
                }
            }
        }

        public void Update(bool replace, AccessControlSpecifier acl)
        {
            // Validation runs before the lock is taken and before anything is cleared, so a
            // rejected list leaves the existing grants untouched.
            ValidateSpecifier(acl);
            lock (_lockobj)
            {
                // With replace set, all grants are dropped first, so passing a null list with
                // replace empties the set.
                if (replace)
                {
                    _permissions.Clear();
                }
                if (acl != null)
                {
                    foreach (AccessControlEntry e in acl.Entries)
                    {
                        // Grant takes the same lock again, which does not block because Monitor
                        // locks are reentrant for the owning thread. The cast holds because
                        // ValidateSpecifier has already rejected every entry whose identity is not
                        // an IIdentityReference.
                        Grant((IIdentityReference)e.Identity, e.Method);
                    }
                }
            }
        }

        public AccessControlSpecifier GetACL()
        {
            var result = new AccessControlSpecifier();
            lock (_lockobj)
            {
                foreach (var entry in _permissions)
                {
                    foreach (var method in entry.Value)
                    {
                        // Emits one entry per role, so a name with two roles produces two entries.
                        // Each identity is a new IdentityReference that carries only the qualified
                        // name.
                        result.Entries.Add(new AccessControlEntry() { Identity = new QUASADEX.Commands.Identity.IdentityReference() { QualifiedName = entry.Key }, Method = method });
                    }
                }
            }
            return result;
        }

        private void ValidateSpecifier(AccessControlSpecifier acl)
        {
            // A single entry whose identity is not an IIdentityReference, including a null
            // identity, rejects the whole list.
            if (acl != null && acl.Entries.Select(e => e.Identity).Where(e => !(e is IIdentityReference)).Any())
                throw new ArgumentException("E2057-16: permission-set requires normalized ACL argument, use [ConvertToResidentACL].");
            return;
        }
    }
}

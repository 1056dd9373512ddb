using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.StereoTypes.Security;

namespace QUASADEX.Security
{
    /// <summary>
    /// Provides an implementation of the <see cref="QUASADEX.Interfaces.IAccessControlList"/> interface.
    /// </summary>
    internal class AccessControlList : Handle, IAccessControlList
    {
        readonly private QUASADEX.Security.Permissions.PermissionSet m_permissions;
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessControlList"/> class.
        /// </summary>
        /// <param name="et">The et.</param>
        public AccessControlList(IExecutionTarget et)
            : base(et)
        {
            m_permissions = new QUASADEX.Security.Permissions.PermissionSet();
        }
        public override string ToString()
        {
            return this.GetType().Name;
        }


        public override QUASADEX.StereoType GetKind()
        {
            return new AccessControlListStereoType();
        }

        #region IAccessControlList Members

        /// <summary>
        /// Sets the access control list specifier.
        /// </summary>
        /// <param name="specifier">The specifier.</param>
        /// <param name="replace">if set to <c>true</c> replace.</param>
        public void SetSpecifier(AccessControlSpecifier specifier, bool replace)
        {
            throw new NotSupportedException("TODO: push!!");
        }

        /// <summary>
        /// Gets the specifier.
        /// </summary>
        /// <returns></returns>
        public AccessControlSpecifier GetSpecifier()
        {
            return m_permissions.GetACL();
        }

        /// <summary>
        /// Sets the readers.
        /// </summary>
        /// <param name="readers">The readers.</param>
        public void SetReaders(params string[] readers)
        {
            // Grants are added, and readers that are already present are not removed.
            SetAccess(new ReadAccess(), ExtractNames(readers));
        }
        /// <summary>
        /// Sets the writers.
        /// </summary>
        /// <param name="writers">The writers.</param>
        public void SetWriters(params string[] writers)
        {
            SetAccess(new WriteAccess(), ExtractNames(writers));

        }
        /// <summary>
        /// Gets the access control.
        /// </summary>
        /// <returns></returns>
        public QUASADEX.Commands.Security.AccessControlSpecifier GetAccessControl()
        {
            return this.m_permissions.GetACL();
        }
        /// <summary>
        /// Sets the access control.
        /// </summary>
        /// <param name="replace">if set to <c>true</c> [replace].</param>
        /// <param name="acl">The acl.</param>
        public void SetAccessControl(bool replace, QUASADEX.Commands.Security.AccessControlSpecifier acl)
        {
            m_permissions.Update(replace, acl);
        }

        private IEnumerable<string> ExtractNames(string[] readers)
        {
            // Each argument may hold several names separated by spaces, semicolons or commas.
            // Empty pieces are dropped, so "a, b;;c" gives a, b and c.
            return readers.SelectMany(e => e.Split(new char[] { ' ', ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Each name is turned into an identity reference and granted the role one by one. A
        /// conversion failure partway leaves the earlier grants in place.
        /// </summary>
        private void SetAccess(AccessRole role, IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                var sr = ObjectFactory.GetService<IIdentityConverter>().ConvertToIdentityReference(name);

                m_permissions.Grant(sr, role);
            }
        }
        #endregion
    }
}

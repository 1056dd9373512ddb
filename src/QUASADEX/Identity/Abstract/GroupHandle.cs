using System;
using System.Collections.Generic;

namespace QUASADEX.Identity.Abstract
{
    using QUASADEX.Interfaces;
    using QUASADEX.Handles;
    using Common;

    /// <summary>
    /// Base group handle. It is read-only unless a subclass overrides the add and remove methods.
    /// </summary>
    internal abstract class GroupHandle : Handle, IGroupHandle
    {
        public abstract IEnumerable<IPrincipalHandle> Members { get; }

        protected GroupHandle(IExecutionTarget et) : base(et)
        {
            
        }

        /// <summary>
        /// Submits a warning log entry whose header is the message and whose data is the extra
        /// arguments.
        /// </summary>
        protected void Warning(string message, params object[] data)
        {
            var m = Log.CreateWarning().WithHeader(message).WithData(data);

            m.Submit();
        }

        // ------------------------
        // ADD MEMBERS
        // ------------------------

        /// <summary>
        /// NOTIFICATION: Add method for a group.
        /// </summary>
        /// <exception cref="NotSupportedException">The specified group handle does not support this operation.</exception>
        public virtual void AddMember(IPrincipalHandle member, params string[] rolenames)
        {
            // Default: any attempt to add a member throws, whatever the member and role names.
            throw new NotSupportedException("E2178-13: group [" + this + "] does not support adding members.");
        }

        // ------------------------
        // REMOVE MEMBERS
        // ------------------------

        /// <summary>
        /// NOTIFICATION: Remove method for a group.
        /// </summary>
        /// <exception cref="NotSupportedException">The specified group handle does not support this operation.</exception>
        public virtual void RemoveMember(IPrincipalHandle member, params string[] rolenames)
        {
            // Default: any attempt to remove a member throws, whatever the member and role names.
            throw new NotSupportedException("E2178-14: group [" + this + "] does not support removing members.");
        }

        /// <summary>
        /// Default: nothing counts as a member, including a null argument or an empty role list.
        /// </summary>
        public virtual bool IsMember(object argument, params string[] rolenames)
        {
            return false;
        }
    }
}

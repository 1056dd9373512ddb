/*
 * Implements the logout command, which takes no arguments. It requires a default security context,
 * closes the workspace if one has been created and is a DORLERIAWorkspace, and only then clears
 * the default security.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DORLERIA.Shell.Abstract;
using DORLERIA.Collections;
using DORLERIA.Shell.Attributes;
using Security.Context;

namespace DORLERIA.Shell.Model
{
    [CommandName("user-logout","logout")]
    public class UserLogoutInstruction : InstructionModelAsync
    {
        public UserLogoutInstruction()
        {
        }

        /// <summary>
        /// Any token at all throws, since the switch has only a default branch.
        /// </summary>
        public static UserLogoutInstruction Parse(IEnumerable<string> tokens)
        {
            var result = new UserLogoutInstruction();

            foreach (var t in tokens)
            {
                switch (t)
                {
                    default:
                        throw new ArgumentException("E4525-02: argument not accepted.");
                }
            }

            return result;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            // Fails before any state changes when nobody is logged in.
            if (ic.GetSecurity() is ISecurityContext security == false)
                throw new InvalidOperationException("E4525-03: no default security.");

            // The workspace close is awaited so that it completes while the security context is
            // still set.
            if (ic.IsWorkspaceCreated && ic.Collections is DORLERIAWorkspace workspace)
                await workspace.Close();

            // The cast fixes the argument's static type, so overload resolution picks the
            // ISecurityContext version of SetSecurity for null.
            ic.SetSecurity((ISecurityContext)null);

        }

        /// <summary>
        /// True for entries opened under the given security context that are not the default
        /// application.
        /// </summary>
        private bool ShouldUnMountCollection(ICollectionManagerEntry entry, ISecurityContext security)
        {
            return entry.Security == security && 
                entry.IsDefaultApplication == false;
        }


    }
}

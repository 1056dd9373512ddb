using Common;

using System;
using System.Collections.Generic;

namespace DORLERIA.Shell
{
    /// <summary>
    /// Logic that helps dispatch cube server messages to an appropriate DORLERIA workspace.
    /// </summary>
    public static class DORLERIAWorkspaceManager
    {
        private static Dictionary<string, IWorkspace> _map = new Dictionary<string, IWorkspace>();

        /// <summary>Register a workspace with the manager; specify an alternative key ID for the registration.</summary>
        public static void Register(IWorkspace workspace, string wskey = null, bool unregister = false)
        {
            // A null key falls back to the workspace's own key, which must also pass validation.
            wskey = wskey ?? workspace.WorkspaceKey;

            //
            // Validate workspace key.

            if (!NameValidation.ValidateFileName(wskey))
            {
                throw new ArgumentException("E5263-05: workspace key argument malformed.");
            }

            // Every read and write of _map takes this lock.
            lock (_map)
            {
                if (_map.TryGetValue(wskey, out var registration))
                {
                    // Interface operands compare by reference, so registering the same instance
                    // again is a no-op.
                    if (registration == workspace)
                    {
                        //
                        // We are registering (idempotent) or unregistering the same entry.

                        if (unregister)
                        {
                            _map.Remove(wskey);
                        }
                    }
                    else
                    {
                        // A different workspace under the key throws, whether registering or
                        // unregistering.
                        throw new ArgumentException("E5263-04: another workspace is already registered under the same name.");
                    }
                }
                else
                {
                    //
                    // No registration exists for the name.

                    if (!unregister)
                    {
                        //
                        // We are registering.

                        _map.Add(wskey, workspace);
                    }
                }
            }
        }

        public static bool TryLookup(string wskey, out IWorkspace workspace)
        {
            // A malformed key throws instead of returning false.
            if (!NameValidation.ValidateFileName(wskey))
            {
                throw new ArgumentException("E5263-12: missing or malformed workspace-key.");
            }

            lock (_map)
            {
                return _map.TryGetValue(wskey, out workspace);
            }
        }

        public static void Clear()
        {
            lock (_map)
            {
                _map.Clear();
            }
        }
    }
}

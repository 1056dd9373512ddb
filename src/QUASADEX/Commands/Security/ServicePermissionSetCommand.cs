/*
 * Sets a service permission and is built fluently through WithScope.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Security;

public class ServicePermissionSetCommand : SecurityCommand
    {
        public object ServiceIdentity, Subject;
        public string ServiceName;
        public bool Reset;

        public List<object> Scopes = new List<object>();
        public ServicePermissionSetCommand WithScope(object scope)
        {
            // Recreates Scopes if the public field was set to null, so the append never meets a
            // null list.
            this.Scopes = this.Scopes ?? new List<object>();
            this.Scopes.Add(scope);
            return this;
        }
    }

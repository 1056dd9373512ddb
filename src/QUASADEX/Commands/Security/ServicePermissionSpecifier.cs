/*
 * Names a subject, a service and that service's scopes.
 */
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Commands.Security;

public class ServicePermissionSpecifier
    {
        public string Subject;
        public string Service;
        public List<string> Scopes;

        public ServicePermissionSpecifier()
        {
        }

        public ServicePermissionSpecifier(string subject, string service, params string[] scopes)
        {
            this.Subject = subject;
            this.Service = service;
            // ToList copies the params array into a new list, and calling with no scopes gives an
            // empty list. The parameterless constructor leaves Scopes null.
            this.Scopes = scopes.ToList();
        }
    }

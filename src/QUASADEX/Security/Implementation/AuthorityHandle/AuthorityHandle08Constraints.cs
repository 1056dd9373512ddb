/*
 * Adds two kinds of constraint to each issued subscriber entry. The first is one
 * ServiceEndPointConstraint for every public endpoint recorded through a PublicEndPointEvent. The
 * second is a ClassConstraint naming the requested or default certificate class. The endpoint list
 * is written by the event handler and read by the issuing task, so both sides lock on the list
 * itself.
 */
namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using System.Collections.Generic;
    using QUASADEX.Exceptions;
    using QUASADEX.Interfaces;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Security;
    using Security.Implementation;
    using global::Security.ECIC.Elements;
    using Security;
    using global::Security.ECIC;
    using QUASADEX.Extensions;

    /// <summary>
    /// Defines an authority that supports constraints.
    /// </summary>
    internal abstract class AuthorityHandle08Constraints : AuthorityHandle07Publish
    {
        protected AuthorityHandle08Constraints(
            IExecutionTarget et
            )
          : base(et)
        {
            _endpoints = new List<NetworkEndPointDescriptor>();
        }
        private readonly List<NetworkEndPointDescriptor> _endpoints;

        protected override void ProcessPublicEndPoint(PublicEndPointEvent e)
        {
            Exception error = null;
            try
            {
                // Locked because PopulateServiceEndPointConstraint reads the same list from the
                // issuing task.
                lock (_endpoints)
                    _endpoints.Add(e.EP);
            }
            catch (Exception exception)
            {
                error = exception;
            }
            // Completes the waiter, such as AddPublicEndPoint, with any error raised while storing
            // the endpoint.
            e.Complete(error);
        }

        protected override void PopulateConstraints(ImplicitCertificate entry, IssueCertificateEvent e)
        {
            // The base constraints come first, then the endpoints, then the class, which fixes
            // their order in entry.Constraints.
            base.PopulateConstraints(entry, e);
            PopulateServiceEndPointConstraint(entry);
            PopulateClassConstraint(entry, e);
        }

        private void PopulateServiceEndPointConstraint(ImplicitCertificate entry)
        {
            // Each stored endpoint is converted to a URI by NetworkConverter; with no endpoints,
            // no service constraint is added.
            using (IExecutionContext context = Target.CreateContext())
                lock (_endpoints)
                foreach (var each in _endpoints)
                {
                    var service = new ServiceEndPointConstraint();
                    service.URI = NetworkConverter.ConvertEndPointToUri(each);
                    entry.Constraints.Add(service);
                }
        }
        /// <summary>
        /// Answers the entry defining the subscriber, and references the
        /// entry's class.
        /// </summary>
        private void PopulateClassConstraint(ImplicitCertificate entry, IssueCertificateEvent e)
        {
            string cls;
            var ctx = GetContextEntry(e.Protocol);
            // RequestedClass is recorded on the context entry by ValidateRequestedClass during
            // subscriber-name validation; when it is absent, the default class identifier is used.
            cls = ctx.RequestedClass ?? DefaultCertificateClassIdentifier;
            // The validated value, which may be normalized, is what goes into the constraint; an
            // unsupported class throws and fails issuance.
            cls = ValidateClassIdentifier(cls);
            entry.Constraints.Add(new ClassConstraint { ClassIdentifier = cls });
        }
    }
}

/*
 * Routes authority commands to operation objects. GetCommands reports the command types this
 * controller handles. Each virtual Execute method builds an operation from the execution context,
 * with null as the second constructor argument, configures it from the command node and runs it.
 * Two of these methods throw NotSupportedException instead. A private helper builds and runs a
 * publication create command that names an authority and optionally lists its endpoints.
 */
using System;
using System.Collections.Generic;
using Common;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Security.Operations;

namespace QUASADEX.Security
{
    public class AuthorityController : IAuthorityController
    {
        #region Converters

        /// <summary>
        /// Each converter property asks ObjectFactory for its service on every read, and no
        /// instance is kept in a field.
        /// </summary>
        protected IMailConverter MailConverter
            => ObjectFactory.GetService<IMailConverter>();

        protected INetworkConverter NetworkConverter
            => ObjectFactory.GetService<INetworkConverter>();

        protected ISecurityConverter SecurityConverter
            => ObjectFactory.GetService<ISecurityConverter>();

        #endregion
        #region Command Protocol

        public IEnumerable<Type> GetCommands()
        {
            // Builds a new command type set instance on every call.
            return new QUASADEX.Configuration.CommandTypeSets.AuthorityCommandTypeSet().GetTypes();
        }

        protected virtual void ExecuteAuthorityBind(IExecutionContext ec, Commands.Security.AuthorityBindCommand node)
        {
            new AuthorityBindOperation(ec, null).WithNode(node).Execute();
        }

        protected virtual object ExecuteAuthorityStatus(IExecutionContext ec, Commands.Security.AuthorityStatusCommand node)
        {
            // Status passes the command's Subject and Arguments to the operation separately
            // instead of the whole node.
            return new AuthorityStatusOperation(ec, null).WithAuthority(node.Subject).WithArguments(node.Arguments).Execute();
        }

        protected virtual IAuthorityHandle ExecuteCertificateAuthorityCreate(IExecutionContext ec, Commands.Security.CertificateAuthorityCreateCommand node)
        {
            return new CertificateAuthorityCreateOperation(ec, null).WithNode(node).Execute();
        }

        protected virtual Commands.Security.AuthorityCertificateRequestResult ExecuteAuthorityCertificateRequest(IExecutionContext ec, Commands.Security.AuthorityCertificateRequestCommand node)
        {
            return new AuthorityCertificateRequestOperation(ec, null).WithNode(node).Execute();
        }

        // REMOVED: [AuthorityPublish] command in 18.08.
        protected virtual object ExecuteAuthorityPublish(IExecutionContext ec, Commands.Security.AuthorityPublishCommand node)
        {
            throw new NotSupportedException("DEPRECATED: ExecuteAuthorityPublish is no longer supported.");
        }
        // AUTHORITY: removed in 18.08
        protected virtual object ExecuteCertificateAuthorityHandlerFactory(IExecutionContext ec, Commands.Security.CertificateAuthorityHandlerFactory node)
        {
            // Like ExecuteAuthorityPublish, this always throws, so callers must expect
            // NotSupportedException.
            throw new NotSupportedException("[AuthorityController] [CertificateAuthorityHandlerFactory] defunct, use QUASADEX shell interface.");
        }

        #endregion
        #region Local functions

        private IReadOnlyPublicationRecord CreateAuthorityPR(IExecutionContext ec, IAuthorityHandle authority, Commands.ServiceLocator locator)
        {
            // The certificate UPN is used twice: as the qualified name element and as the subject
            // of the domain-service keyword qualified with "authority".
            var qn = authority.Identity.Certificate.UPN;

            var pc = new Commands.Publication.PublicationCreateCommand();
            pc.Items.Add(new Commands.Publication.QualifiedNameElement { Name = qn });
            var qualifier = Converter.CommonConverters.QualifierFactory.CreateDomainServiceKeyword(qn, "authority");
            pc.Items.Add(qualifier);

            // Pairs the authority's identity reference with an AuthorityRole in a single
            // publication element.
            var pie = new Commands.Publication.Elements.PublicationIdentityElement();
            pie.Roles.Add(new Commands.Publication.Roles.AuthorityRole());
            pie.Identity = authority.Identity.GetIdentityReference();

            pc.Items.Add(pie); // authority identity

            // The locator is optional. Without one, the record is still created without endpoints
            // and only a warning is logged.
            if (locator != null)
            {
                // Tagging the locator changes the caller's object before it is added to the
                // command.
                locator.AddSpecifier(new Commands.Identifiers.AuthorityServiceSpecifier());

                pc.Items.Add(locator);
            }
            else
            {
                Common.Log.Warning("authority publication has no endpoints.");
            }

            // Runs the command on the context's target, which returns the created record through
            // the out parameter.
            ec.Target.ExecuteExtract(out IReadOnlyPublicationRecord newpr, pc);

            return newpr;
        }

        #endregion
    }
}

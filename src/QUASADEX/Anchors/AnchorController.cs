/*
 * Turns anchor nodes into digests and carries out anchor commands against an execution context.
 * Workspace, dynamic, create, security and evaluate work is handed to operation objects that are
 * configured through chained With calls and finished with Execute. Static and storage anchors are
 * reduced to the first digest their qualifier yields. The namespace install and status commands
 * first run the converted anchor through the execution target to get its digest, then work on the
 * key distributions stored under that digest. The only state kept between calls is the security
 * manager built by Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Anchors
{
    using QUASADEX.Anchors.Operations;
    using QUASADEX.Commands;
    using QUASADEX.Commands.Catalog;
    using QUASADEX.Commands.Namespace;
    using QUASADEX.Commands.Namespace.Anchors;
    using QUASADEX.Commands.Namespace.Results;
    using QUASADEX.Exceptions;
    using QUASADEX.Interfaces;
    using QUASADEX.Operations;
    using QUASADEX.Security;
    using QUASADEX.Security.Permissions;
    using Common;
    using Cube.Interface;
    using Cube.Security;

    public class AnchorController : QUASADEX.Interfaces.Factory.IAnchorController, IExecutionController
    {
        private AnchorSecurityManager _securitymanager;

        protected QUASADEX.Interfaces.Converter.IAnchorConverter AnchorConverter
        {
            // Resolved from the object factory on every read; none of the four converter
            // properties caches its service.
            get { return ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IAnchorConverter>(); }
        }

        protected QUASADEX.Interfaces.Converter.IQualifierConverter QualifierConverter
        {
            get { return ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IQualifierConverter>(); }
        }

        protected QUASADEX.Interfaces.Converter.IStorageConverter StorageConverter
        {
            get { return ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IStorageConverter>(); }
        }

        protected QUASADEX.Interfaces.Converter.ISecurityConverter SecurityConverter
        {
            get { return ObjectFactory.GetService<QUASADEX.Interfaces.Converter.ISecurityConverter>(); }
        }

        public object Initialize(IExecutionTarget et)
        {
            // ExecuteAnchorSecurity hands this manager on, so Initialize must run before it; a
            // second call replaces the manager.
            _securitymanager = new AnchorSecurityManager(et);

            return null;
        }

        protected virtual byte[] ExecuteWorkspaceAnchor(IExecutionContext ec, WorkspaceAnchor node)
        {
            return new WorkspaceAnchorOperation(ec).WithNode(node).Execute();
        }

        protected virtual byte[] ExecuteStaticAnchor(IExecutionContext ec, StaticAnchor node)
        {
            var qualifier = QualifierConverter.ConvertToDigestCollection(ec, node.Value);

            // If the qualifier yields, say, three digests, the first is returned and the rest are
            // ignored; yielding none raises the E3585-14 error.
            if (!qualifier.Digests.Any())
                throw new ArgumentException("E3585-14: static anchor argument [" + node.Value + "] did not yield any digest.");

            return qualifier.Digests.First();
        }

        protected virtual byte[] ExecuteStorageAnchor(IExecutionContext ec, StorageAnchor node)
        {
            var qualifier = QualifierConverter.TranslateKeywords(node.Qualifier).GetDigests();

            // Only the first entry's digest is used, with no separate empty check like the one the
            // static case has.
            return qualifier.First().Digest;
        }

        protected virtual DigestCollection ExecuteMultiAnchor(IExecutionContext ec, MultiAnchor node)
        {
            return new DigestCollection(node.Elements);
        }

        protected virtual byte[] ExecuteDynamicAnchor(IExecutionContext ec, DynamicAnchor node)
        {
            return new DynamicAnchorOperation(ec).WithNode(node).Execute();
        }

        protected virtual Anchor ExecuteAnchorCreate(IExecutionContext ec, AnchorCreateCommand node)
        {
            return new AnchorCreateOperation(ec).WithActor(node.Actor).WithStorage(node.Storage).WithBindToAnchors(node.BindToAnchors).Execute();
        }

        protected virtual object ExecuteNamespaceAnchorInstall(IExecutionContext ec, NamespaceAnchorInstallCommand node)
        {
            // The owner is optional here and stays null when the command names none; it is needed
            // only once permissions are given.
            var owner = node.Owner != null ? SecurityConverter.ConvertToPrincipalHandle(ec, node.Owner) : null;
            var anchor = AnchorConverter.ConvertToAnchor(ec, node.Anchor);
            var provider = StorageConverter.ConvertToStorageProvider(ec, node.Provider);
            var results = new List<object>();

            // Executing the anchor node on the target yields its digest; the cast assumes that
            // node evaluates to a byte array.
            var digest = (byte[])ec.Target.Execute(anchor);

            provider.Feign(digest);

            if (node.Permissions != null)
            {
                // Permissions without an owner are rejected, because the distributions below are
                // written inside the owner's security context and are bound to the owner.
                if (owner == null)
                    throw new ControllerArgumentException(this, "actor identity required when permissions are specified.");

                using (new ProviderSecurityContext(owner))
				{
					var readers = SecurityConverter.PermissionsToPrincipalList(ec, global::Security.AccessMethod.Read, node.Permissions);
                    var writers = SecurityConverter.PermissionsToPrincipalList(ec, global::Security.AccessMethod.Write, node.Permissions);
                    // Both updates below go through this one manager, which is bound to the
                    // provider, the anchor digest and the owner.
                    var distributions = new CubeKeyDistributionManager(provider, digest, owner);

                    // Note that we override access here at the key distribution level since our access control will be determined by the manifest.
                    // However include readers as a convenient way of enabling the writers with their keys.

					results.Add(distributions.Update(ec, "x-quasadex/key-icyve43t", readers.Union(writers)));
					// Only writers get the second key collection, so a reader who is not also a
					// writer receives only the first; the Union above lists a principal who is
					// both only once.
					results.Add(distributions.Update(ec, "x-quasadex/key-ipgtchui", writers));
				}
			}

            // The anchor is appended last, so the result holds either the anchor alone or two
            // update results followed by the anchor.
            results.Add(anchor);

            return results.ToArray(); 
        }

        protected virtual object ExecuteNamespaceAnchorStatus(IExecutionContext ec, NamespaceAnchorStatusCommand node)
        {
            // Unlike install, the owner is always converted here, since the whole status query
            // runs under its security context.
            var owner = SecurityConverter.ConvertToPrincipalHandle(ec, node.Owner);
            var anchor = AnchorConverter.ConvertToAnchor(ec, node.Anchor);
            var provider = StorageConverter.ConvertToStorageProvider(ec, node.Provider);
            var results = new List<KeyDistributionStatusCollection>();

            // Note that prior to completing the anchor evaluation we compute the anchor. Since provider context is
            // not necessarily established at this point. As a result we need to establish a security context with
            // the owner to ensure our operations occur with the correct security privilege.

            using (new ProviderSecurityContext(owner))
			{
                var digest = (byte[])ec.Target.Execute(anchor);
                var status = new CubeKeyDistributionManager(provider, digest);

                results.Add(status.QueryCollection("x-quasadex/key-icyve43t"));
                // These are queried in the same order install updates them, so the returned array
                // holds the status of the first key collection, then the second.
                results.Add(status.QueryCollection("x-quasadex/key-ipgtchui"));
            }

            return results.ToArray(); 
        }

        protected virtual ISecurityHandle ExecuteAnchorSecurity(IExecutionContext ec, AnchorSecurityCommand node)
        {
            // Receives the manager created by Initialize; every other command builds its operation
            // from the context and the command's values alone.
            return new AnchorSecurityOperation(ec).WithSecurityManager(_securitymanager).WithNode(node).Execute();
        }

        protected virtual object ExecuteAnchorEvaluate(IExecutionContext ec, AnchorEvaluateCommand node)
        {
            return new AnchorEvaluateOperation(ec).WithNode(node).Execute();
        }
    }
}

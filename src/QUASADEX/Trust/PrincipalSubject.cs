/*
 * Represents a trust subject backed by a security principal, taking its name and key id from that
 * principal. It adds qualified-name permissions from a modifiable parent collection to looked-up
 * statements. Before qualification it refreshes principal handles for intents that require a
 * refresh.
 */
namespace QUASADEX.Trust
{
    using System;

    using Statements;
    using StereoTypes.Abstract;
    using Interfaces;

    public sealed class PrincipalSubject : Subject
    {
        public readonly global::Security.ISecurityPrincipal Principal;

        public override string Name => this.Principal.Name;

        public override string KeyID => this.Principal.KeyID;

        public PrincipalSubject(QUASADEX.Interfaces.ITrustCollection parent, global::Security.ISecurityPrincipal principal, Subject previous = null)
            : base(parent, previous)
        {
            // A null principal is refused because Name and KeyID read through it.
            this.Principal = principal ?? throw new ArgumentNullException();
        }

        public override string ToString() => $"PS({Principal})";

        protected override TrustStatement OnGetAdditionalPermissions(Type typeintent, TrustStatement statement)
        {
            // Only a parent that supports modification can supply name-based permissions;
            // otherwise the statement passes through unchanged.
            if (this.Parent is ITrustCollectionModify modify)
            {
                var additional = modify.GetQualifiedNamePermissions(this.Name, typeintent);
                if (additional != null)
                {
                    statement = additional.Combine(statement);
                }
            }
            return statement;
        }

        public override void OnBeforeQualify(Type typeintent)
        {
            base.OnBeforeQualify(typeintent);

            if (this.Principal is IPrincipalHandle handle)
            {
                // Refresh the handle only when the intent requires a refresh.

                if (typeof(IRequireRefreshIntent).IsAssignableFrom(typeintent))
                {
                    handle.Refresh(PrincipalRefreshOption.Wait);
                }
            }
        }
    }
}

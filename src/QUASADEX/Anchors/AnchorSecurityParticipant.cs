/*
 * Immutable participant that pairs a principal with its anchor security entry and is addressed by
 * the principal's qualified name. SourceID, LastUpdate and State are never assigned, so they keep
 * their defaults.
 */
using System;
using QUASADEX.Anchors.Abstract;
using QUASADEX.Interfaces;

namespace QUASADEX.Anchors
{
    #region class AnchorSecurityParticipant

    internal class AnchorSecurityParticipant : IAnchorSecurityParticipant, IParticipant
    {
        public object SourceID { get; }
        public IPrincipalHandle Identity { get; }
        public string Address { get; }
        public IAnchorSecurityEntry Entry { get; }
        public DateTime? LastUpdate { get; }
        public ObjectState State { get; }

        public AnchorSecurityParticipant(IPrincipalHandle identity, IAnchorSecurityEntry entry)
        {
            // A null identity or entry throws ArgumentNullException without a parameter name.
            Identity = identity ?? throw new ArgumentNullException();
            Entry = entry ?? throw new ArgumentNullException();

            Address = Identity.QualifiedName;
        }

        /// <summary>
        /// Gives the type name followed by the address in parentheses.
        /// </summary>
        public override string ToString() => (GetType().Name + "(" + Address + ")");
    }
    #endregion
}

namespace QUASADEX.Trust
{
    using System;
    using QUASADEX.Commands.Security;

    /// <summary>
    /// Subject known only by its key identifier, before a principal for the key is loaded.
    /// </summary>
    public sealed class KeyIdentifierSubject : Subject
    {
        public readonly KeyIdentifier Identifier;

        public override string Name => Identifier.ID;

        public override string KeyID => Identifier.ID;

        public KeyIdentifierSubject(QUASADEX.Interfaces.ITrustCollection parent, KeyIdentifier identifier)
            : base(parent)
        {
            Identifier = identifier ?? throw new ArgumentNullException();
        }
    }
}

namespace QUASADEX.Trust
{
    using System;

    /// <summary>
    /// Subject named by a qualified name; it holds the permissions granted to that name, which
    /// principals of the same name receive in addition to their own.
    /// </summary>
    public sealed class QualifiedNameSubject : Subject
    {
        private readonly string _name;

        public override string Name => _name;

        /// <summary>
        /// A name carries no key.
        /// </summary>
        public override string KeyID => null;

        public QualifiedNameSubject(QUASADEX.Interfaces.ITrustCollection parent, string name)
            : base(parent)
        {
            _name = name ?? throw new ArgumentNullException();
        }
    }
}

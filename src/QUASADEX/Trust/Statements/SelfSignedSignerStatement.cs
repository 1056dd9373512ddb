using Security;

namespace QUASADEX.Trust.Statements
{ 
    /// <summary>
    /// Defines a signature statement that is expressed by the object which is not bound to any particular signature intent.
    /// </summary>
    public class SelfSignedSignerStatement : SignerStatement
    {
        /// <summary>
        /// Returns the statement that this extends to.
        /// </summary>
        public SignerStatement BasedOn { get; private set; }

        /// <summary>
        /// The signer and evidence are shared with the base statement; a null baseon throws before
        /// this body runs.
        /// </summary>
        public SelfSignedSignerStatement(SignerStatement baseon)
            : base(baseon.Signer, baseon.Evidence)
        {
            this.BasedOn = baseon;
        }
    }
}

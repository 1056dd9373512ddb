using Common;
using Security.Interfaces.Algorithms;


namespace Security.Algorithms.GHASH
{
    /// <summary>
    /// GHASH accumulator that uses the hash subkey of its parent.
    /// </summary>

    internal class GHASHChild : GHASHBase, IGHASHChild
    {

        private readonly GHASHRoot _parent;

        /// <summary>
        /// Uses the parent's H, so Y0 is built under the same key as the tag.
        /// </summary>
        public override GF128Element H => _parent.H;


        public GHASHChild(GHASHRoot parent)
        {
            _parent = parent;
            this.Initialize();
        }




    } // GHASHChild

}

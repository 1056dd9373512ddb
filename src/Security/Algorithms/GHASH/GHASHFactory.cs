/*
 * Creates a root GHASH accumulator keyed by k and hands it out as IGHASH.
 */
using Common;
using Security.Interfaces.Algorithms;


namespace Security.Algorithms.GHASH
{
    public static class GHASHFactory
    {
        public static IGHASH Create(byte[] k)
        {
            return new GHASHRoot(k);
        }
    }



}

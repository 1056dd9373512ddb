/*
 * Lock request options, non-exclusive by default. Clone gives a memberwise copy whose reference
 * fields are shared with the original.
 */
using System;


namespace DORLERIA.Collections.Data
{
    public class LockParameters
    {
        public bool Exclusive = false;
        public string Owner;
        public TimeSpan? Timeout;
        public LockDomain Domain;
        public string Scope;

        internal LockParameters Clone() => (LockParameters)this.MemberwiseClone();
    }
}

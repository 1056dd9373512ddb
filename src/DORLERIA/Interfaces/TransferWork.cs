namespace DORLERIA.Interfaces
{
    public class TransferWork
    {
        /// <summary>Status object used by namespace to track progression; what complete
        /// fields mean will be namespace specific; i.e. order arbitrary.</summary>
        public object Context;

        /// <summary>
        /// Both byte counts are set by the namespace; their meaning follows Context.
        /// </summary>
        public long TotalBytes;
        public long CompleteBytes;

        public TransferStatus Status;

        /// <summary>Controls whether progress is cumulative with prior contexts; or
        /// if the reported object should be the sole determinant of transfer progression.</summary>
        public bool Accumulate;

        /// <summary>
        /// Progress accumulates with prior contexts unless a caller clears this.
        /// </summary>
        public TransferWork() { Accumulate = true; }

        public override string ToString()
        {
            return this.GetType().Name + "(" + Status.ToString() + ", " + TotalBytes.ToString() + ")";
        }
    }
}

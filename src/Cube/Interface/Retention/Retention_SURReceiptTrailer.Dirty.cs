/*
 * Retention record with tag 26 that carries a single 64-bit Sequence.
 */
using System;

namespace Cube.Interface.Retention
{
    public class SURReceiptTrailer : SURRecord
    {
        #region Attributes

        public Int64 Sequence;
        public override Int32 Tag => 26;

        #endregion
    }
}

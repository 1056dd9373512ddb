/*
 * Retention record with tag 23 holding PAID, a first generation and a valuation.
 */
using System;

namespace Cube.Interface.Retention
{
    public class SURPolicyValuation : SURRecord
    {
        #region Attributes

        public int PAID;
        public long FirstGeneration;
        public int Valuation;
        public override Int32 Tag => 23;

        #endregion
    }
}

using System;

namespace Cube.Interface.Retention
{
    /// <summary>
    /// Item valuation record with tag 27; its type is listed in RetentionReportTypeSet.
    /// </summary>
    public class SURItemValuation : SURRecord
    {
        #region Attributes

        public int D;
        public int Valuation;
        public override Int32 Tag => 27;

        #endregion
    }
}

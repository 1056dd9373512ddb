using System;

namespace Cube.Interface.Retention
{
    /// <summary>
    /// Item valuation record with tag 27. RetentionReportTypeSet does not list this type, so its
    /// map does not resolve tag 27.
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

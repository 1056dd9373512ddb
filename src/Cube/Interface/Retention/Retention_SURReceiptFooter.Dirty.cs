/*
 * Signature record identified by tag 24; it adds no fields of its own.
 */
using System;

namespace Cube.Interface.Retention
{
    public class SURReceiptFooter : SURSignatureRecord
    {
        #region Attributes

        public override Int32 Tag => 24;

        #endregion
    }
}

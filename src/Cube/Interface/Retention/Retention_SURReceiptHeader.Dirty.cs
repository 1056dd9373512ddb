/*
 * Retention record with tag 22 holding a report digest, a specifier and a signer key id.
 */
using System;

namespace Cube.Interface.Retention
{
    public class SURReceiptHeader : SURRecord
    {
        #region Attributes

        public byte[] DigestOfReport;
        public string Specifier;
        public string SignerKeyID;
        public override Int32 Tag => 22;

        #endregion
    }
}

namespace Cube.Interface.Retention
{
    public class SURReportHeader : SURRecord
    {
        /// <summary>
        /// The tag identifies the record type, so each SUR type must keep a distinct, stable tag;
        /// changing one breaks existing data.
        /// </summary>
        public override int Tag => 17;

        /// <summary>
        /// Reports association timestamp.
        /// </summary>
        public long T0;

        /// <summary>
        /// Reports previous SUR from which authGroup identifier.
        /// </summary>
        public byte[] PreviousDOR;

        /// <summary>
        /// Reports storageId
        /// </summary>
        public byte[] StorageID;

        /// <summary>
        /// Reports reporting node specifier.
        /// </summary>
        public string Specifier;

        /// <summary>
        /// Reports signer key identifier.
        /// </summary>
        public string SignerKeyID;

        /// <summary>
        /// Reports contingent cluster identifier.
        /// </summary>
        public string Contingent;
    }
}

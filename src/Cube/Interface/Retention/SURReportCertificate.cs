namespace Cube.Interface.Retention
{
    public class SURReportCertificate : SURRecord
    {
        /// <summary>
        /// The tag must stay distinct from the other SUR record tags.
        /// </summary>
        public override int Tag => 18;

        /// <summary>
        /// Reports node certificate data.
        /// </summary>
        public byte[] Certificate;
    }
}

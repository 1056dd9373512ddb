/*
 * Signed report record with tag 21 that adds no fields to the inherited VerifyData.
 */
namespace Cube.Interface.Retention
{
    public class SURReportFooter : SURSignatureRecord
    {
        public override int Tag => 21;
    }
}

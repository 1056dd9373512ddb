/*
 * Report record with tag 25 that carries no data fields of its own.
 */
namespace Cube.Interface.Retention
{
    public class SURReportTrailer : SURRecord
    {
        public override int Tag => 25;
    }
}

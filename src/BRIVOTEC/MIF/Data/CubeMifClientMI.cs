/*
 * Holds the client's own record: its logical address and implementation type.
 */
namespace BRIVOTEC.MIF.Data
{
    public class CubeMifClientMI
    {
        public string LogicalAddress;
        public string Implementation;
    }
}

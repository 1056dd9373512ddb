/*
 * Flat record of a network node's address and concrete type name.
 */
namespace BRIVOTEC.MIF.Data.Network
{
    public class NetworkNodeMI
    {
        public string Implementation;

        public string Address;
    }
}

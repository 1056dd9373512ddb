/*
 * Builds a service name by prefixing a management domain ID, defaulting to MIManager's current
 * domain when none is given.
 */
using MIF;

namespace BRIVOTEC.MIF
{
    public static class CubeMifConverter
    {
        public static string GetServiceName(string mid = null)
        {
            mid = mid ?? MIManager.Instance.ManagementDomainID;

            var name = "quasadex:mif:" + mid;

            return name;
        }
    }
}

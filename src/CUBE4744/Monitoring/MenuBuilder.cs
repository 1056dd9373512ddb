/*
 * Supplies the action label for a node result or a manifest result as a fixed string; the overload
 * is chosen by the compile-time type of the argument.
 */
using CUBE4744.Monitoring.Data;

namespace CUBE4744.Monitoring
{
    internal class MenuBuilder
    {
        public string GetActions(ContingentNodeResult result)
        {
            //1.Properties
            //2.Status
            
            return "Properties - Status";
        }

        public string GetActions(ContingentManifestResult result)
        {
            //1.Properties
            //2.Refresh

            return "Properties - Refresh";
        }
    }
}

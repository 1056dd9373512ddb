/*
 * Names a service kind and where to reach it.
 */
namespace DORLERIA.Publications.Data
{
    public class ServiceDescriptor
    {
        public string ServiceKind;
        public string Location;
    }
}

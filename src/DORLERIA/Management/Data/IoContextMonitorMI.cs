/*
 * Field record carrying the I/O monitor's total and active operation counts.
 */
using Common;

namespace DORLERIA.Management.Data
{
    public class IoContextMonitorMI
    {
        public long TotalNumberOfOperations;
        public long NumberOfActiveOperations;

        public IoContextMonitorMI() { }
    }
}

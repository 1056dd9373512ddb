/*
 * Class-level attribute carrying an optional data set name, an optional view mode and an auto-grid
 * flag, all set only through the constructor and defaulting to null, null and false.
 */
using System;

namespace Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataSetDescriptorAttribute : Attribute
    {
        public string DataSetName { get; }

        public bool EnableAutoGrid { get; }

        public string ViewMode { get; }

        public DataSetDescriptorAttribute(string datasetname = null, string viewmode = null, bool enableautogrid = false)
        {
            DataSetName = datasetname;
            EnableAutoGrid = enableautogrid;
            ViewMode =  viewmode;
        }
    }
}

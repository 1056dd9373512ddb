/*
 * Holds the filters and paging window for a mount-table lookup: auto-mount flag, mount path,
 * collection URI, fetch count and offset.
 */
using System;

namespace DORLERIA.Collections.Data
{
    public class MountTableQuery
    {
        public bool AutoMountOnly;
        public String MountPath;
        public String CollectionURI;
        public Int32 Fetch;
        public Int32 Offset;

        public MountTableQuery()
        {
        }
    }
}

/*
 * Reports the outcome for one mount path and collection URI, with Error holding any failure.
 */
using System;

namespace DORLERIA.Collections.Data
{
    public class MountTableResult
    {
        public string CollectionURI;
        public string MountPath;
        public Exception Error;

        public MountTableResult()
        {
        }
    }
}

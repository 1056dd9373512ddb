/*
 * Describes one session handle for display, rendered through HandleToHtmlConverter.
 */
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.RuntimeTypes;
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Session
{
    [HtmlConverter("HandleToHtmlConverter")]
    public class SessionHandleDescriptor
    {
        public long ID;

        public object DisplayName;

        public string URI;

        /// <summary>
        /// Holds nested descriptors of the handles this one depends on. It is not initialized, so
        /// it is null until assigned.
        /// </summary>
        public List<SessionHandleDescriptor> DependsOn;

        public object StereoType;

        public object RuntimeType;

        public ObjectState State;

        public int RefCount;
    }
}

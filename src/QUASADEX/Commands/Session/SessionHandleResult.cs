/*
 * One session handle as returned to callers: its ID, stereotype, descriptor, implementation
 * object, reference count and URI.
 */
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.RuntimeTypes;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionHandleResult
    {
        public long ID;

        public StereoType Kind;
        
        public SessionHandleDescriptor Descriptor;

        public object Implementation;

        public int RefCount;

        public string URI;
    }
}

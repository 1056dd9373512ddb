/*
 * Abstract base that holds an untyped command text and a source URI, both with public setters.
 */
using QUASADEX.RuntimeTypes;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public abstract class TargetInitializer
    {
        public object CommandText
        {
            get;
            set;
        }

        public string SourceURI
        {
            get;
            set;
        }
    }
}

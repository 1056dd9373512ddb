/*
 * Keeps a per-thread stack of contexts. Each constructor makes its context current, and Dispose
 * puts the predecessor back, so nested contexts restore the outer one. Target finds the execution
 * target by walking from the current context back through earlier ones until one has a target.
 */
using System.Threading;
using QUASADEX.Interfaces;

namespace QUASADEX.Serialization
{
    public class TargetSerializationContext : System.IDisposable
    {
        static private ThreadLocal<TargetSerializationContext> _current = new ThreadLocal<TargetSerializationContext>();

        public static TargetSerializationContext Current
        {
            get { return _current.Value; }
        }

        public static IExecutionTarget Target
        {
            get { return _current.Value?.GetTarget(); }
        }

        private TargetSerializationContext _previous;
        private IExecutionTargetHandles _eth;

        public TargetSerializationContext(IExecutionTarget et)
        {
            _previous = _current.Value;
            _current.Value = this;
            // A target that does not implement IExecutionTargetHandles leaves _eth null, so the
            // predecessor's target is used instead.
            if (et != null) _eth = et as IExecutionTargetHandles;
            else _eth = GetTarget();
        }

        bool _disposed;

        public void Dispose()
        {
            if (!_disposed)
            {
                _current.Value = _previous;
                _disposed = true;
            }
        }

        public RuntimeTypes.ObjectReference CreateReference(object value)
        {
            return Converter.CommonConverters.ObjectReferenceConverter.ToObjectReference(Target, value);
        }

        private IExecutionTargetHandles GetTarget()
        {
            if (_eth != null) return _eth;
            if (_previous != null) return _previous.GetTarget();
            return null;
        }
    }
}

/*
 * Base for every network message in this namespace. Construction draws a Sequence from
 * UniqueTimeSource, and the message also carries sender, recipient, hop and metric, plus
 * annotations marked NotSerialized.
 */
using Common;
using Cube.Attributes;
using Cube.Converters;
using Cube.Interface.Network;
using System.Linq;

namespace Cube.Interface.Messages
{
    public abstract class CubeNetworkMessage : IMessage, IAnnotationContainer
    {
        #region Constructors

        public CubeNetworkMessage()
        {
            // This runs before any derived constructor body, so derived copy constructors that
            // assign Sequence overwrite this value.
            UpdateSequence();
        }

        #endregion

        #region Methods

        public override string ToString() => MessageTraceFormatter.ToDebugString(this);

        public void IncrementMetric()
        {
            Metric += 1;
        }

        public void UpdateSequence()
        {
            Sequence = UniqueTimeSource.GetUniqueTime().Ticks;
        }

        /// <summary>
        /// Appends by building a new array each time and returns the same message for chaining;
        /// Annotations stays null until the first call.
        /// </summary>
        public IMessage WithAnnotation(IMessageAnnotation annotation)
        {
            _annotations = _annotations == null
                ? new IMessageAnnotation[] { annotation }
                : _annotations.Concat(new IMessageAnnotation[] { annotation }).ToArray();
            return this;
        }

        #endregion

        #region Attributes

        public Address Sender { get; set; }
        public long Sequence { get; protected set; }
        public int Hop { get; set; }
        public int Metric { get; protected set; }
        public Address Recipient { get; set; }

        [NotSerialized]
        public IMessageAnnotation[] Annotations => _annotations;

        [NotSerialized]
        private IMessageAnnotation[] _annotations;

        #endregion
    }
}

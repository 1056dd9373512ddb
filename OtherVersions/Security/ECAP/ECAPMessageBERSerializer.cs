/*
 * Serializes a message the same way as its base class. When class tracing is on for the runtime
 * type, it also logs the message type name, the byte count and a hex dump of the encoded bytes.
 */
using System;
using System.Text;

namespace Security.ECAP
{
    class ECAPMessageBERSerializer : ECAPBERSerializer
    {
        public override byte[] Serialize( object m )
        {
            var sm = base.Serialize( m );

            if( Common.ClassTrace.IsTraceEnabled( GetType() ) )
            {
                Common.Log.CreateDebug().WithHeader( "[ECAPBERSerializer] serialized [{0}] {1} bytes:", m.GetType().Name, sm.Length ).WithData( Common.HexDump.Convert( sm ) ).Submit();
            }

            return sm;
        }
    }
}

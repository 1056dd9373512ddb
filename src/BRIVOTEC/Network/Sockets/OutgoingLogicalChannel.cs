/*
 * Sends the body of an outgoing message as frames on a logical channel, with credit-based flow
 * control. The body's OnDataAvailable event tells the channel context that data is ready, and the
 * context then calls ReadData to fill a frame. Credit starts at FrameLengthLimit and drops by the
 * bytes each frame carries; ReadAck replaces it with the receiver's acknowledged BufferAvailable.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Net.Sockets;
using System.Security.Cryptography;


using Common;
using Common.Stateful;
using Common.Buffering;

using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Physical;

using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Physical.Connections;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Routing;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Network.Sockets;
using BRIVOTEC.Network.Sockets.Abstract;


namespace BRIVOTEC.Network.Sockets
{
    internal class OutgoingLogicalChannel:LogicalChannel
    {
        public IMessageSendContext  SendContext{get;private set;}
        public bool     IsDataPending                   => ReadIsDataPending();
        public bool     IsDataAvailableHandlerRegistered{get;private set;}

        /// <summary>
        /// Upper bound on a frame's data and also the initial credit, which the constructor reads
        /// once.
        /// </summary>
        public int      FrameLengthLimit = 4096;

        public OutgoingLogicalChannel(IChannelContext context,ushort scn,ushort rcn,IMessageSendContext sc):base(context,scn,rcn,true)
        {
            SendContext = sc;
            BufferAvailable = FrameLengthLimit;
            SendContext.Message.Body.OnDataAvailable += RelayStreamDataReady;
        }

        public bool ReadIsDataPending()
        {
            return (0<SendContext.Message.Body.DataAvailable);
        }
        /// <summary>
        /// Replaces the credit with the acknowledged value instead of adding to it.
        /// </summary>
        public void ReadAck(DataAck ack)
        {
            BufferAvailable = ack.BufferAvailable;
        }
        /// <summary>
        /// Reads at most min(credit, FrameLengthLimit) bytes. With 1000 bytes of credit and 3000
        /// available, 1000 are read and credit drops to 0, so the next call throws until an ack
        /// restores credit.
        /// </summary>
        public bool ReadData(FrameHeader frame)
        {
            bool    fin;
            int     maxcount,readcount;
            RelayStream body = SendContext.Message.Body;

            maxcount = Math.Min(BufferAvailable,FrameLengthLimit);
            if(maxcount==0)
            {
                throw new BufferUnavailableException("E3969-09: buffer unavailable.");
            }
            if(0<body.DataAvailable)
            {
                // The pooled buffer may be longer than maxcount, so only maxcount bytes are
                // passed to the read.
                byte[]  buffer = BufferPool.Instance.Allocate(maxcount,"U4045-07");

                readcount = body.NetworkRead(buffer,0,maxcount);
                if(0<readcount)
                {
                    frame.Flags |= FrameFlags.Data;
                    frame.BufferToRelease = buffer;
                    frame.DataOffset = 0;
                    frame.DataLength = readcount;
                    frame.Data = buffer;
                    BufferAvailable -= readcount;
                }
            }
            if(body.IsTransmissionCompleted)
            {
                // if previous frame was final empty
                // rule 2. frame can only be final once!
                if(!IsFinal || frame.DataLength!=0 )
                {
                    frame.Flags |= FrameFlags.Final;
                    IsFinal = true;
                }
            }
            // True when the frame has any flag set, including flags set before this call, meaning
            // there is something to send.
            fin = 0 != frame.Flags;
            return fin;
        }

        private void RelayStreamDataReady(object sender,EventArgs e)
        {
            Context.OnDataAvailable(this);
        }
    }
}

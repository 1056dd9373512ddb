/*
 * Stress-tests a TCP echo peer by connecting to Destination, sending random blocks of bytes and
 * checking that the bytes read back match what was sent, while printing a running count of
 * verified bytes. It runs as a state machine on StatefulObject: connect, read and write callbacks
 * only queue events, and the handlers move between Starting, Ready, Failed and Terminated. Sent
 * bytes stay in a memory buffer with one offset for bytes written and one for bytes verified, and
 * the buffer is emptied once both reach its end. At most one read and one write are outstanding at
 * a time.
 */
using System;
using System.Linq;

namespace BRIVOTEC.Utilities
{
    using global::BRIVOTEC.Diagnostics;
    using Common;
    using Common.Buffering;
    using Common.Stateful;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;

    public class EchoStress : StatefulObject, IDisposable
    {
        #region Classes
        private class Starting: StateBase {}
        private class Ready: StateBase {}
        private class Failed: StateBase {}
        private class Terminated: StateBase {}

        private class StartEvent : EventBase {}
        private class ConnectedEvent : EventBase { public readonly IAsyncResult AR; public ConnectedEvent(IAsyncResult ar) => AR = ar; }
        private class BucketEvent : EventBase { public int Count; }
        private class BufferToSocket : EventBase {}
        private class WriteComplete : EventBase { public readonly IAsyncResult AR; public readonly int Count; public WriteComplete(IAsyncResult ar, int count) { AR = ar; Count = count; } }
        private class ReadStart : EventBase { }
        private class ReadComplete : EventBase { public readonly IAsyncResult AR; public int Count; public ReadComplete(IAsyncResult ar) => AR = ar; }
        private class ErrorEvent : EventBase { public Exception Error { get; } public ErrorEvent(Exception error) => Error = error; }
        private class TerminateEvent : EventBase { }
        private class DisposeEvent : WaitableEventBase { }
        #endregion

        /// <summary>
        /// Holds bytes generated but not yet both written and verified. _readpos is the offset
        /// already written to the socket, _checkpos is the offset already checked against echoed
        /// data, and _verified is the total verified since start.
        /// </summary>
        private readonly MemoryStream _buffer;
        private long _readpos, _checkpos, _verified;
        public event EventHandler OnTerminated;
        public IPEndPoint Destination { get; set; }
        protected TcpClient TCP { get; }
        protected Stream IO => TCP.GetStream();
        protected BufferPool BP => BufferPool.Instance;
        protected Random R { get; }
        /// <summary>
        /// Non-null while a read or write is in flight, which keeps ProcessReadStart and WriteFlush
        /// from starting a second concurrent operation.
        /// </summary>
        private IAsyncResult _readar, _writear;
        /// <summary>
        /// True while inside a run of mismatched bytes, so only the start and end of each run are
        /// logged rather than every byte.
        /// </summary>
        private bool _glitching;

        /// <summary>
        /// Checked only when a whole block has been verified, so a run can overshoot the limit by
        /// up to one block; long.MaxValue runs until failure or disposal.
        /// </summary>
        public long LimitOfBytes { get; set; }

        public EchoStress()
        {
            this.R = new Random();
            this.TCP = new TcpClient();
            _buffer = new MemoryStream();
            LimitOfBytes = long.MaxValue;

            this.AddHandler<StartEvent>(this.ProcessStart);
            this.AddHandler<ConnectedEvent>(this.ProcessConnected);
            this.AddHandler<ReadStart>(this.ProcessReadStart);
            this.AddHandler<ReadComplete>(this.ProcessReadComplete);
            this.AddHandler<BucketEvent>(this.ProcessBucket);
            this.AddHandler<BufferToSocket>(this.ProcessBufferToSocket);
            this.AddHandler<WriteComplete>(this.ProcessWriteComplete);
            this.AddHandler<ErrorEvent>(this.ProcessError);
            this.AddHandler<TerminateEvent>(this.ProcessTerminate);
            this.AddHandler<DisposeEvent>(this.ProcessDispose);
        }

        protected override bool ShowState => false;
        protected override bool ShowEvents => false;
        public override string ToString() => GetType().Name+"("+new object[] {_checkpos, _readpos, _buffer.Length }.ToSeparatorList()+")";

        [Conditional("VERBOSE")]
        protected void Trace(string message)
        {
            Common.Log.Create(Common.LogSeverity.Information)
                .WithHeader("[{0,-30}] {1}", "EchoStress", message)
                .Submit();
        }

        private void TracePositions()
        {
        }

        /// <summary>
        /// Scales by powers of 1000; example: 1,234,567 verified bytes prints "1.23 MB". Interim
        /// lines end in a carriage return so the next status overwrites them, and the final line
        /// ends in a newline.
        /// </summary>
        private void PrintStatus(bool final = false)
        {
            var
                dvalue = (double)_verified;
            var
                vunits = "bytes";

            if (dvalue < 1000)
            {
                vunits = "bytes";
                ;
            }
            else
            if (dvalue < 1000000)
            {
                vunits = "kB";
                dvalue = dvalue / 1000;
            }
            else
            if (dvalue < 1000000000)
            {
                vunits = "MB";
                dvalue = dvalue / 1000000;
            }
            else
            {
                vunits = "GB";
                dvalue = dvalue / 1000000000;
            }

            Console.Write("echo " + (dvalue.ToString("0.00") + " " + vunits).PadLeft(16) + (final ? ".           \n" : " ...        \r"));
        }

        /// <summary>
        /// Requests the move to Final through the event queue, as with every other transition, and
        /// then calls the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.QueueEvent(new DisposeEvent());
            base.Dispose(disposing);
        }

        public void Start() => this.QueueEvent(new StartEvent());

        /// <summary>
        /// Entering Ready starts the first read and the first block together. Entering Terminated
        /// closes the socket, prints the final count and raises OnTerminated.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            if (this.State is Starting)
            {
                this.ConnectBegin();
            }
            else
            if (this.State is Ready)
            {
                this.QueueEvent(new ReadStart());
                this.QueueEvent(this.CreateBucket());
            }
            else
            if (this.State is Terminated)
            {
                this.Disconnect();

                this.PrintStatus(true);
                ;
                this.OnTerminated?.Invoke(this,null);
            }
        }

        private void ProcessStart(StartEvent e)
        {
            if (this.State is Initial)
            {
                this.SetState(new Starting());
            }
        }

        private void ProcessConnected(ConnectedEvent e)
        {
            try
            {
                TCP.EndConnect(e.AR);

                if (this.State is Starting)
                {
                    this.SetState(new Ready());
                }
            }
            catch (Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
        }

        /// <summary>
        /// Every connect, read and write failure ends up here and moves the object to Failed. After
        /// that no reads or new blocks are issued, because those handlers act only in Ready.
        /// </summary>
        private void ProcessError(ErrorEvent e)
        {
            Common.Log.CreateWarning().WithHeader($"W4052-20: ECHOSTRESS in state [{this.State}] error:\n{e.Error.ToSummaryString()}")
                .Submit();

            if (this.State is Failed == false)
            {
                this.SetState(new Failed());
            }
        }

        private void ProcessReadStart(ReadStart e)
        {
            if (_readar == null && this.State is Ready)
            {
                var
                    buffer = this.BP.Allocate(4096,"M4054-09-echo-stress-read");

                _readar = IO.BeginRead(buffer,0,buffer.Length,(ar) => this.QueueEvent(new ReadComplete(ar)),buffer);
            }
        }

        /// <summary>
        /// Compares the received block with the same number of sent bytes starting at _checkpos and
        /// logs mismatches by absolute offset. A zero-byte read means the peer closed, which is
        /// raised as an error after the pooled buffer is released.
        /// </summary>
        private void ProcessReadComplete(ReadComplete e)
        {
            var
                wbuffer = e.AR.AsyncState as byte[];

            DebugVerifier.Assert(_readar == e.AR);

            try
            {
                _readar = null;

                e.Count = IO.EndRead(e.AR);

                if (e.Count == 0)
                {
                    this.BP.Release(wbuffer);
                    throw new EndOfStreamException("Connection closed by the remote side.");
                }

                _buffer.Position = _checkpos;

                var
                    rbuffer = new byte[e.Count];
                var
                    rcount = _buffer.Read(rbuffer, 0, e.Count);

                DebugVerifier.Assert(rcount == e.Count);

                for (int i = 0; i < rcount; i++)
                {
                    if (rbuffer[i] != wbuffer[i])
                    {
                        if (_glitching == false)
                        {
                            _glitching = true;
                            Common.Log.Pimp("R4054-05: GLITCH @"+(_verified+i)+":");
                        }
                    }
                    else
                    {
                        if (_glitching)
                        {
                            _glitching = false;
                            Common.Log.Highlight("R4054-07: GLITCH @"+(_verified+i));
                        }
                    }
                }

                this.BP.Release(wbuffer);

                _checkpos += e.Count;
                _verified += e.Count;

                this.PrintStatus();
                this.ClearBuffer();

                // A new block is generated only after every sent byte has been echoed and
                // verified, so no more than one block is ever in flight.
                if (_checkpos == _buffer.Length)
                {
                    if (this.State is Ready)
                    {
                        if (_verified < this.LimitOfBytes)
                        {
                            this.QueueEvent(this.CreateBucket());
                        }
                        else
                        {
                            this.QueueEvent(new TerminateEvent());
                        }
                    }
                }

                if (this.State is Ready)
                {
                    this.QueueEvent(new ReadStart());
                }
            }
            catch (Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
        }

        /// <summary>
        /// Appends the block at the end of the buffer, after any bytes still waiting to be written
        /// or verified, then triggers a write.
        /// </summary>
        private void ProcessBucket(BucketEvent e)
        {
            _buffer.Position = _buffer.Length;

            var
                wbuffer = new byte[e.Count];

            R.NextBytes(wbuffer);

            _buffer.Write(wbuffer);

            this.QueueEvent(new BufferToSocket());
        }

        private void ProcessBufferToSocket(BufferToSocket e)
        {
            this.WriteFlush();
        }

        /// <summary>
        /// Advances the written offset by the count captured when the write began. The pooled send
        /// buffer is released in finally whether EndWrite succeeds or throws.
        /// </summary>
        private void ProcessWriteComplete(WriteComplete e)
        {
            var
                xbuffer = e.AR.AsyncState as byte[];

            try
            {
                _writear = null;
                IO.EndWrite(e.AR);

                _readpos += e.Count;

                this.ClearBuffer();
                this.WriteFlush();
            }
            catch ( Exception error)
            {
                this.QueueEvent(new ErrorEvent(error));
            }
            finally
            {
                BP.Release(xbuffer);
            }
        }

        private void ProcessTerminate(TerminateEvent e)
        {
            if (this.State is Ready)
            {
                this.SetState(new Terminated());
            }
        }

        private void ProcessDispose(DisposeEvent e)
        {
            if (this.State is Final == false)
            {
                this.SetState(new Final());
            }

            e.Complete();
        }

        private void ConnectBegin() => TCP.BeginConnect(Destination.Address, Destination.Port, (ar)=> this.QueueEvent(new ConnectedEvent(ar)), null);

        private void Disconnect() => TCP.Close();

        /// <summary>
        /// Block size is drawn from 1 to 4998 bytes, because the upper bound of Random.Next is
        /// exclusive.
        /// </summary>
        private BucketEvent CreateBucket() => new BucketEvent() { Count = R.Next(1, 4999) };

        /// <summary>
        /// Resets only when everything in the buffer has been both written and verified; otherwise
        /// both offsets must stay valid against the existing data.
        /// </summary>
        private void ClearBuffer()
        {
            if (_readpos == _checkpos && _checkpos == _buffer.Length)
            {
                _readpos = 0;
                _checkpos = 0;
                _buffer.SetLength(0);
            }
        }

        /// <summary>
        /// Sends everything from the written offset to the end in one write; example: length 3000
        /// with _readpos 1000 gives a 2000-byte write.
        /// </summary>
        private void WriteFlush()
        {
            if (_writear == null && _readpos < _buffer.Length)
            {
                var
                    scount = (int)(_buffer.Length - _readpos);
                var
                    sbuffer = this.BP.Allocate(scount,"M4054-10");

                _buffer.Position = _readpos;

                scount = _buffer.Read(sbuffer,0,scount);

                _writear = IO.BeginWrite(sbuffer,0,scount,(ar) => this.QueueEvent(new WriteComplete(ar,scount)),sbuffer);
            }
        }
    }
}

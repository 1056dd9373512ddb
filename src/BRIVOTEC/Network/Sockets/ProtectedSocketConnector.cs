using System;
using System.Linq;
using System.Text;

using System.Net;
using System.Net.Sockets;

using System.IO;
using System.Diagnostics;
using System.Diagnostics.Contracts;

using Common;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Network.Sockets.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Diagnostics;

using static Common.ServiceProviderExtensions;

namespace BRIVOTEC.Network.Sockets
{
    /// *
    /// ******************************** class ProtectedSocketConnector ********************************
    /// *
    internal class ProtectedSocketConnector : SocketConnector
    {
        /// ******************************** Constants ********************************
        private const    int HeaderByteSize = 4;

        /// ******************************** Fields ********************************
        private          TcpClient _tcpc;
        private Lazy<Stream> _rawio;
        private Lazy<ProtectedStream> _pio;
        private Lazy<IAuthenticationProtocol> _ac;
        private readonly MemoryStream _writebuffer;
        private readonly MemoryStream _readbuffer;
        IAsyncResult _writear;
        IAsyncResult _readar;

        /// ******************************** Properties ********************************

        protected IAuthenticationProtocol AC => _ac.Value;

        protected NetworkAddress AuthenticatedAddress { get; private set; }

        override public TcpClient C => _tcpc;

        override protected bool CanEnterFinal => base.CanEnterFinal && _readar is null && _writear is null;

        protected IPEndPoint EP { get; }

        protected sealed override Stream IO => PIO;

        override public bool IsInbound { get; }

        private ProtectedStream PIO => _pio.Value;

        private Stream RawIO => _rawio.Value;

        override public object RemoteEP => EP;

        protected ISecurityProvider Security { get; }

        /// 
        /// ******************************** Constructor ********************************
        /// 
        private ProtectedSocketConnector(INetworkAdapter adapter, ISecurityProvider security) : base(adapter)
        {
            Security = security ?? throw new ArgumentNullException(nameof(security));

            _readbuffer = new MemoryStream();
            _writebuffer = new MemoryStream();

            InvalidateConnection();

            AddHandler<AuthenticateStartEvent>(ProcessAuthenticateStart);
            AddHandler<AuthenticateCompleteEvent>(ProcessAuthenticateComplete);

            AddHandler<RawWriteStartEvent>(ProcessRawWriteStart);
            AddHandler<RawWriteCompleteEvent>(ProcessRawWriteComplete);

            AddHandler<RawReadStartEvent>(ProcessRawReadStart);
            AddHandler<RawReadCompleteEvent>(ProcessRawReadComplete);

            AddHandler<RawClosedEvent>(ProcessRawClosed);

            AddHandler<ProtectedDataAvailableEvent>(ProcessReadProtected);
            AddHandler<ProtectedBufferAvailableEvent>(ProcessWriteProtected);
        }

        public ProtectedSocketConnector(INetworkAdapter adapter, ISecurityProvider security, IPEndPoint ep) : this(adapter, security)
        {
            EP = ep;
            _tcpc = new TcpClient();
            IsInbound = false;
        }

        public ProtectedSocketConnector(INetworkAdapter adapter, ISecurityProvider security, TcpClient c) : this(adapter, security)
        {
            DebugVerifier.Assert(c.Connected);

            _tcpc = c ?? throw new ArgumentNullException(nameof(c));

            EP = c.Client.RemoteEndPoint as IPEndPoint;
            IsInbound = true;
        }

        /// ******************************** Commom ********************************

        override public string ToString() => $"PSC({Adapter.ID}, {_sequence}, {((IsInbound) ? "in" : "out")})";

        protected bool ShowRawIO => ClassTrace.IsTraceEnabled(typeof(ProtectedSocketConnectorIOTraceFlag));

        protected bool ShowSecurity => ClassTrace.IsTraceEnabled(typeof(ProtectedSocketConnectorSecurityTraceFlag));

        ///
        /// Trace an I/O protocol message.
        ///
        [Conditional("DEBUG")]
        protected void TracePDU(string message) => Trace(ShowRawIO, message);

        /// 
        /// ********************************** Members **********************************
        /// 

        /// ********************************* Cleanups **********************************
        private void Cleanup(bool final = false)
        {
            if (_tcpc != null)
            {
                _tcpc.Close();
                _tcpc = null;
            }

            if (!(_ac is null) && _ac.IsValueCreated)
            {
                _ac = null;
            }

            if (!(_pio is null) && _pio.IsValueCreated)
            {
                _pio.Value.Close();
            }

            if (final && !(_pio is null))
            {
                _pio = null;
            }

            if (final && !(_rawio is null) && _rawio.IsValueCreated)
            {
                _rawio.Value.Close();

                _rawio = null;
            }
        }

        private void InvalidateConnection()
        {
            DebugVerifier.Assert(!IsInbound);

            Cleanup(true);

            _tcpc = new TcpClient();

            _ac = new Lazy<IAuthenticationProtocol>(ValidateAC);
            _pio = new Lazy<ProtectedStream>(ValidatePIO);
            _rawio = new Lazy<Stream>(ValidateRawIO);

            _readbuffer.SetLength(0);
            WriteBufferReset();

            Trace(ShowSecurity, "M4049-15: connection invalidated.");
        }

        private ProtectedStream ValidatePIO()
        {
            var result = new S5196ProtectedStream(AC, IsInbound);

            result.DataAvailable += (sender, args) => QueueEvent<ProtectedDataAvailableEvent>(new ProtectedDataAvailableEvent());
            result.BufferAvailable += (sender, args) => QueueEvent<ProtectedBufferAvailableEvent>(new ProtectedBufferAvailableEvent());

            Trace(ShowRawIO, $"M4049-13: using [{result}].");

            return result;
        }

        private Stream ValidateRawIO()
        {
            /// 
            /// The raw network stream of the TCP client.
            /// 
            return C.GetStream();
        }

        /// 
        /// Create a connector-security-layer authentication handler using the
        /// adapter's security settings and session parameter.
        /// 
        private IAuthenticationProtocol ValidateAC()
        {
            var ap = CubeNetAuthenticationFactory.CreateConnectorSession
            (
                Adapter.GetService<IAuthenticationManager>(),
                LocalAddress,
                IsInbound,
                null
            );

            Trace(ShowSecurity, "M4056-12: authentication ", (IsInbound) ? "server" : "client", " context [", $"{ap}", "] created.");

            return ap;
        }

        #region Stateful Object

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);
            /// 
            /// Initiate authentication.
            /// 
            if (snew is Authenticating)
            {
                AuthenticationInitiate();
            }
        }

        protected override bool OnResetOutgoing()
        {
            InvalidateConnection();

            return base.OnResetOutgoing();
        }

        protected override void OnEnterTerminating()
        {
            Cleanup(false);

            base.OnEnterTerminating();
        }

        protected override void OnEnterFinal()
        {
            Cleanup(true);

            base.OnEnterFinal();
        }

        #endregion

        class Authenticating : Installing
        {
            public Connecting Previous { get; }

            public Authenticating(Connecting previous) => Previous = previous;
        }

        #region Authentication

        class AuthenticateStartEvent : EventBase { }

        class AuthenticateCompleteEvent : EventBase { }

        private void ProcessAuthenticateStart(AuthenticateStartEvent e)
        {
            try
            {
                if (State is Connecting CN)
                {
                    SetState(new Authenticating(CN));
                }
                else
                {
                    ReportUnhandledEvent(e);
                }
            }
            catch (Exception ex)
            {
                QueueEvent<ErrorEvent>(new ErrorEvent(ex));
            }

        }

        private void ProcessAuthenticateComplete(AuthenticateCompleteEvent e)
        {
            if (State is Authenticating AU)
            {
                AuthenticationComplete();

                SetState(AU.Previous);

                /// 
                /// Notify the adapter (which updates the connection table).
                /// 
                LinkStart();

                /// 
                /// Frames that arrived with the last authentication frame are still buffered.
                /// 
                try
                {
                    ReadDisassemble();
                }
                catch (Exception ex)
                {
                    QueueEvent<ErrorEvent>(new ErrorEvent(ex));
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        #endregion

        #region Raw Data Output

        class RawReadStartEvent : EventBase { }

        class RawReadCompleteEvent : TransferEvent
        {
            public RawReadCompleteEvent(IAsyncResult ar) : base(ar)
            {
            }
        }

        class RawWriteStartEvent : EventBase { }

        class RawWriteCompleteEvent : TransferEvent
        {
            public readonly int Count;

            public RawWriteCompleteEvent(IAsyncResult ar, int count) : base(ar)
            {
                Count = count;
            }
        }

        class RawClosedEvent : EventBase { }

        private void ProcessRawWriteStart(RawWriteStartEvent e)
        {
            RawWriteStart();
        }

        private void ProcessRawWriteComplete(RawWriteCompleteEvent e)
        {
            if (RawWriteComplete(e))
            {
                RawWriteStart();

                /// 
                /// Check if the protocol layer has outgoing SPDUs, if so,
                /// write the buffered output (which triggers an furhter RawWriteStart()).
                /// 
                ProtectedReadToBuffer();
            }

            if (State is Terminating)
            {
                TryEnterFinal();
            }
        }

        private void ProcessRawReadStart(RawReadStartEvent e)
        {
            if (_readar is null)
            {
                RawReadBegin();
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessRawReadComplete(RawReadCompleteEvent e)
        {
            RawReadComplete(e);

            if ((State is Connecting) || (State is Ready) || (State is Authenticating))
            {
                RawReadBegin();
            }
            else if (State is Terminating)
            {
                TryEnterFinal();
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessRawClosed(RawClosedEvent e)
        {
            if (State is Terminating)
            {
                TryEnterFinal();
            }
            else if (State is Final)
            {
                return;
            }
            else
            {
                QueueEvent<CloseEvent>(new CloseEvent());
            }
        }

        class ProtectedDataAvailableEvent : EventBase { }

        private void ProcessWriteProtected(ProtectedBufferAvailableEvent e)
        {
            if (_readar is null)
            {
                RawReadBegin();
            }
        }

        class ProtectedBufferAvailableEvent : EventBase { }

        private void ProcessReadProtected(ProtectedDataAvailableEvent e)
        {
            if ((State is Connecting) || (State is Ready))
            {
                ProtectedReadToBuffer();
            }
            else if (State is Closing)
            {
                return;
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        protected override void OnInitialize()
        {
            if (IsInbound)
            {
                QueueEvent<AuthenticateStartEvent>(new AuthenticateStartEvent());
            }
            else
            {
                C.BeginConnect(EP.Address, EP.Port, ConnectCompleted, null);
            }
        }

        protected override void AdapterDataAccept(AdapterDataEvent e)
        {
            if (e.AD.AdapterAddress != AuthenticatedAddress) throw new AuthenticationException($"E5197-12: remote adapter address mismatch: expected {AuthenticatedAddress}, got {e.AD.AdapterAddress}.");

            base.AdapterDataAccept(e);
        }

        #endregion

        /// 
        /// ******************************** Authentication ********************************
        /// 
        private void AuthenticationInitiate()
        {
            if (!IsInbound)
            {
                byte[] circulation = AC.Transact();

                if (!(circulation is null))
                {
                    WriteFrameData(circulation, 0, circulation.Length);
                }
            }

            QueueEvent<RawReadStartEvent>(new RawReadStartEvent());
        }

        private void AuthenticationReceiveData(int payload)
        {
            try
            {
                byte[] rawdata = new byte[payload];

                _readbuffer.Read(rawdata, 0, payload);

                var tosend = AC.Transact(rawdata);

                var exception = AC.Error;

                if (exception != null)
                {
                    QueueEvent<ErrorEvent>(new ErrorEvent(exception));
                }
                else if (AC.IsCompleted)
                {
                    QueueEvent<AuthenticateCompleteEvent>(new AuthenticateCompleteEvent());
                }

                if (!(tosend is null))
                {
                    WriteFrameData(tosend, 0, tosend.Length);
                }
            }
            catch (Exception ex)

            {
                QueueEvent<ErrorEvent>(new ErrorEvent(ex));
            }
        }

        private void AuthenticationComplete()
        {
            AuthenticatedAddress = Logical.NetworkAddressManager.AM.Register(AC.RemoteCredential);

            Adapter.GetService<IAuthenticationManager>(out var m);

            m.RegisterSession(new ConnectorAuthenticationSession(AC, (IsInbound) ? AuthenticatedAddress : LocalAddress, (IsInbound) ? LocalAddress : AuthenticatedAddress, IsInbound));
        }

        /// 
        /// ******************************** Write Protected Streaming ********************************
        ///
        /// Move pending protected output into the write buffer and
        /// request a raw write.
        /// 
        private void ProtectedReadToBuffer()
        {
            DebugVerifier.Assert(IsProcessing);

            /// 
            /// Write will only be successful in (early) INITIAL or READY state.
            /// In all other states, any writer request will fail.
            /// 
            if ((_writebuffer.Position == HeaderByteSize) && ((State is Connecting) || (State is Ready)) && PIO.IsDataAvailable)
            {
                _writebuffer.Seek(0, SeekOrigin.End);

                PIO.ProtectedRead(_writebuffer);

                QueueEvent<RawWriteStartEvent>(new RawWriteStartEvent());
            }
        }

        ///
        /// Write raw buffered data to TCP.
        /// 
        private void RawWriteStart()
        {
            int count;
            byte[] data = null;

            try
            {
                /// 
                /// Allow BeginWrite() if there is data to write and
                /// no write is in progress somewhere else.
                /// 
                if ((_writebuffer.Length > HeaderByteSize) && (_writear is null) && (C.Connected))
                {
                    WriteBufferPrepare();

                    /// 
                    /// Using a constant size buffer for async transmit has 
                    /// a note in the documentation "Specifies the data to send."
                    /// 
                    count = (int)_writebuffer.Length;
                    data = BP.Allocate(count, "M3036-04-psc-raw-write");

                    _writebuffer.Position = 0;
                    _writebuffer.Read(data, 0, count);

                    TracePDU($"M3036-04: <~~~~ 0x{count:X4} bytes.");

                    _writear = RawIO.BeginWrite(data, 0, count, ar => QueueEvent<RawWriteCompleteEvent>(new RawWriteCompleteEvent(ar, count)), data);

                    data = null;

                    WriteBufferReset();
                }
                else
                {
                    /// 
                    /// If C.Connected is false here,
                    /// ProcessWriteComplete() could attempt another write,
                    /// while we already know that the socket closed.
                    /// Using C.Connected is still suboptimal because it
                    /// is not able to know that the socket just closed while
                    /// this write was still in progress.
                    /// 
                }
            }
            catch (Exception e)
            {
                QueueEvent<ErrorEvent>(new ErrorEvent(e));
            }
            finally
            {
                BP.Release(data);
            }
        }

        ///
        /// Write completion (for both).
        /// 
        /// Data refers to the output message that was just send over the wire,
        /// length refers to the message length.
        /// 
        /// Return TRUE when EndWrite() was performed on raw data socket.
        /// 
        private bool RawWriteComplete(RawWriteCompleteEvent e)
        {
            bool result = true;

            /// 
            /// The raw byte data that was sent
            /// 
            byte[] data = e.AR.AsyncState as byte[];

            DebugVerifier.Assert(!(data is null));
            DebugVerifier.Assert(e.AR == _writear);

            try
            {
                _writear = null;

                RawIO.EndWrite(e.AR);
            }
            catch (ObjectDisposedException)
            {
                /// 
                /// The stream was closed by the operating system or another process; we
                /// can ignore this error because it simply means that the stream can't
                /// write any more data (because it's closed).
                /// 

                /// 
                /// Do not mark as result = false. The read side will deliver an EOF
                /// event, so there is no reason to notify via a different channel.
                /// 
            }
            catch (Exception ex)
            {
                QueueEvent<ErrorEvent>(new ErrorEvent(ex));

                result = false;
            }
            finally
            {
                BP.Release(data);
            }

            return result;
        }

        #region Frame buffering

        ///
        /// Reset the write buffer to an empty frame: a zeroed length header
        /// of HeaderByteSize bytes without payload.
        /// 
        /// Only one BeginWrite at a time is allowed, a second write must not be performed
        /// while a write is in progress (_writear != null).
        /// 
        private void WriteBufferReset()
        {
            _writebuffer.Position = 0;
            _writebuffer.Write(new byte[HeaderByteSize]);
            _writebuffer.SetLength(HeaderByteSize);
        }

        ///
        /// Prepare the buffer for transmission, calculate body bytes, write
        /// length field.
        /// 
        private void WriteBufferPrepare()
        {
            int paylen = (int)_writebuffer.Length - HeaderByteSize;

            DebugVerifier.Assert(0 <= paylen);

            _writebuffer.Position = 0;
            _writebuffer.Write(BitConverter.GetBytes(paylen), 0, HeaderByteSize);
        }

        ///
        /// Append data to the output write buffer and start the raw write.
        /// 
        private void WriteFrameData(byte[] data, int offset, int length)
        {
            DebugVerifier.Assert(IsProcessing);

            _writebuffer.Seek(0, SeekOrigin.End);
            _writebuffer.Write(data, offset, length);

            /// 
            /// Now have PDUs waiting in the output buffer.
            /// 
            RawWriteStart();
        }

        ///
        /// Initiate asynchronous raw read.
        /// 
        private void RawReadBegin()
        {
            byte[] data = null;

            /// 
            /// Only one read allowed at a time.
            /// 
            DebugVerifier.Assert(_readar is null);

            try
            {
                data = BP.Allocate(4096, "M4054-11-psc-raw-read");
                _readar = RawIO.BeginRead(data, 0, data.Length, ar => QueueEvent<RawReadCompleteEvent>(new RawReadCompleteEvent(ar)), data);
                data = null;
            }
            catch (ObjectDisposedException)
            {
                /// 
                /// The stream was closed by the operating system or another process; we
                /// can ignore this error because it simply means that the stream can't
                /// read any more data (because it's closed).
                /// 
                QueueEvent<RawClosedEvent>(new RawClosedEvent());
            }
            catch (Exception ex)
            {
                QueueEvent<ErrorEvent>(new ErrorEvent(ex));
            }
            finally
            {
                BP.Release(data);
            }
        }

        ///
        /// Raw receive completion.
        /// 
        private void RawReadComplete(RawReadCompleteEvent e)
        {
            byte[] data = e.AR.AsyncState as byte[];

            DebugVerifier.Assert(e.AR == _readar);
            DebugVerifier.Assert(!(data is null));

            try
            {
                int count;

                _readar = null;

                count = RawIO.EndRead(e.AR);

                if (0 < count)
                {
                    /// 
                    /// Append the newly received bytes still directly into 
                    /// read memory stream.
                    /// 
                    _readbuffer.Seek(0, SeekOrigin.End);
                    _readbuffer.Write(data, 0, count);

                    ReadDisassemble();
                }
                else
                {
                    /// 
                    /// When the connection is closed and EndRead() called, it will return 0
                    /// 
                    QueueEvent<RawClosedEvent>(new RawClosedEvent());
                }
            }
            catch (ObjectDisposedException)
            {
                /// 
                /// The stream was closed by the operating system or another process; we
                /// can ignore this error because it simply means that the stream can't
                /// read any more data (because it's closed).
                /// 
                QueueEvent<RawClosedEvent>(new RawClosedEvent());
            }
            catch (Exception ex)
            {
                QueueEvent<ErrorEvent>(new ErrorEvent(ex));
            }
            finally
            {
                BP.Release(data);
            }
        }

        private void ReadDisassemble()
        {
            /// 
            /// Disassemble frames from the incoming buffer.
            /// 
            int paylen;
            byte[] payhdr = new byte[HeaderByteSize];

            _readbuffer.Position = 0;

            while (_readbuffer.Position + HeaderByteSize <= _readbuffer.Length)
            {
                /// 
                /// Header ready, check full frame size ready.
                /// 
                _readbuffer.Read(payhdr, 0, HeaderByteSize);

                paylen = BitConverter.ToInt32(payhdr, 0);

                if (paylen < 0)
                {
                    throw new InvalidDataException($"frame length {paylen} is invalid.");
                }

                var position = _readbuffer.Position + paylen;

                if (position <= _readbuffer.Length)
                {
                    Trace(ShowRawIO, "M4055-03: ~~~~> 0x", $"{HeaderByteSize + paylen:X4}", " bytes.");

                    if (State is Authenticating)
                    {
                        AuthenticationReceiveData(paylen);

                        break;
                    }
                    else
                    {
                        /// 
                        /// Incoming SPDU (security protocol).
                        /// 
                        PIO.ProtectedWrite(_readbuffer, paylen);

                        DebugVerifier.Assert(_readbuffer.Position == position);
                    }
                }
                else
                {
                    /// 
                    /// Need more data. No enough input, set position before header.
                    /// 
                    _readbuffer.Seek(-HeaderByteSize, SeekOrigin.Current);
                    break;
                }
            }

            /// 
            /// Truncate the consumed part of the _readbuffer stream.
            /// 
            TruncateLeft(_readbuffer);
        }

        ///
        /// Asynchronous connect resolution.
        /// 
        private void ConnectCompleted(IAsyncResult ar)
        {
            try
            {
                C.EndConnect(ar);
                QueueEvent<AuthenticateStartEvent>(new AuthenticateStartEvent());
            }
            catch (Exception e)
            {
                QueueEvent<ErrorEvent>(new ErrorEvent(e));
            }
        }

        #endregion
    }
}

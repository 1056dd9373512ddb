/*
 * Adapts a P5191 protocol context to the authentication protocol interface for one side of a
 * handshake. The context is created lazily from a credential exported from this address's
 * certificate. Its remote-credential callback converts the peer's credential and asks the
 * authentication manager to accept it. Transact drives the context one step at a time, and once
 * the context completes it records either the remote credential or the error and raises Completed.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Common;

using BRIVOTEC.Converters;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

using Security.P5191;

namespace BRIVOTEC.Security
{
    internal class P5191CubeNetWrapper : IAuthenticationProtocol
    {
        public event EventHandler Completed;

        public IAuthenticationManager AuthMgr { get; }
        public int ID { get; }
        public Exception Error { get; private set; }
        public bool IsCompleted => Context.IsCompleted;
        private bool IsResponder { get; }
        public NetworkAddress MyAddress { get; }
        public string ProtocolIdentifier => "P5191";
        public X509Certificate2 RemoteCertificate => Context.RemoteCredential?.GetX509Certificate();
        public CubeNetCertificate RemoteCredential { get; private set; }
        public string UseCase { get; }

        private INetworkAdapter Adapter => AuthMgr.Adapter;
        private IP5191Context Context => _context.Value;
        private IP5191Credential ProtocolCredential => _credential.Value;

        /// <summary>
        /// A null manager or address throws; the use case only appears in trace messages.
        /// </summary>
        public P5191CubeNetWrapper(IAuthenticationManager authmgr, bool responder, NetworkAddress address, string usecase)
        {
            ID = ObjectNumberFactory.GetNextID();

            AuthMgr = authmgr ?? throw new ArgumentNullException();
            MyAddress = address ?? throw new ArgumentNullException();
            IsResponder = responder;
            UseCase = usecase;

            _context = new Lazy<IP5191Context>(ValidateContext);
            _credential = new Lazy<IP5191Credential>(ValidateCredential);
        }

        /// <summary>
        /// Gated by its own trace flag type rather than by this class.
        /// </summary>
        private bool Verbose => ClassTrace.IsTraceEnabled(typeof(Diagnostics.CubeAuthenticationVerboseTraceFlag));

        public override string ToString() => GetType().Name + $"({ID})";

        public void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
                Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        /// <summary>
        /// The local credential comes from a certificate created for MyAddress.
        /// </summary>
        private IP5191Credential ValidateCredential()
        {
            return CredentialConverter.ExportToP5191(NetworkAddressManager.CreateCertificate(MyAddress, false));
        }
        private IP5191Context ValidateContext()
        {
            var context = P5191Factory.CreateContext(ProtocolCredential, IsResponder);
            context.ValidateCredential = ValidateRemoteCredential;

            return context;
        }
        /// <summary>
        /// Any exception while converting or accepting the peer's credential is logged as a warning
        /// and becomes a false result instead of propagating into the context.
        /// </summary>
        private bool ValidateRemoteCredential(IP5191Credential credential)
        {
            var res = false;
            CubeNetCertificate cert = null;

            try
            {
                cert = ExtractCredential(credential);
                cert = AuthMgr.AcceptCertificate(cert);

                res = true;
            }
            catch (Exception x)
            {
                Trace(true, LogSeverity.Warning, $"W5193-06: credential [{credential}] was not accepted: ", x, ObjectDebugFormatter.ToDebugString(cert)); // 5193-06
            }

            return res;
        }

        /// <summary>
        /// Blocks on the context's task for each step. When that step completes the context,
        /// success sets RemoteCredential and failure sets Error, and in both cases Completed is
        /// raised with null event arguments. Every exception, including one thrown by a Completed
        /// handler, is rethrown wrapped as E5193-05.
        /// </summary>
        public byte[] Transact(byte[] input)
        {
            byte[] result;

            try
            {
                result = Context.Transact(input).Result;

                if (Context.IsCompleted)
                {
                    if (Context.Error == null)
                    {
                        RemoteCredential = ExtractCredential(Context.RemoteCredential);
                        Trace(Verbose, LogSeverity.Debug, $"M5191-01: authentication {UseCase} successful.", RemoteCredential.ToDebugString()); // 5191-01
                    }
                    else
                    {
                        Error = Context.Error;
                        Trace(Verbose, LogSeverity.Error, $"E5191-01: authentication {UseCase} failed:", Error); // 5191-01
                    }

                    Completed?.Invoke(this, null);
                }
            }
            catch (Exception x)
            {
                throw new ApplicationException($"E5193-05: CUBE.NET authentication protocol {ProtocolIdentifier} failed.", x); // 5193-05
            }

            return result;
        }

        /// <summary>
        /// Reads the context lazily, so calling this first creates the context.
        /// </summary>
        public byte[] DeriveSessionKey(byte[] tweak = null)
        {
            return Context.DeriveSessionKey(IsResponder, tweak);
        }

        /// <summary>
        /// Conversion uses the security provider obtained from the network adapter.
        /// </summary>
        private CubeNetCertificate ExtractCredential(IP5191Credential argument)
        {
            CubeNetCertificate res;

            Adapter.GetService(out ISecurityProvider secpro);
            {
                res = CredentialConverter.ImportFromP5191(argument, secpro);
            }

            return res;
        }

        /// <summary>
        /// Both are created on first use; the context needs the credential.
        /// </summary>
        private readonly Lazy<IP5191Context> _context;
        private readonly Lazy<IP5191Credential> _credential;
    }
}

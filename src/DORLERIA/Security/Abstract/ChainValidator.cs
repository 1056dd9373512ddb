/*
 * Base for chain validators: a derived class supplies the computed chain and its status flags,
 * while this class derives validity from the chain, reads trace switches and formats log entries.
 * Build reads the derived chain getter once and turns any exception into a warning and a false
 * result.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using DORLERIA.Diagnostics;
using Common;
using Common.Logging;

namespace DORLERIA.Security.Abstract
{
    /// <summary>
    /// The base class for a certificate-chain validator aggregator.
    /// </summary>
    public abstract class ChainValidator : IChainValidator
    {
        public ChainOptions Options { get; set; } = new ChainOptions();
        public abstract X509Certificate2[] CertificateChain { get; }
        /// <summary>
        /// True whenever the derived getter returns a non-null chain; the getter runs on every
        /// read, and an exception thrown by it propagates here instead of yielding false.
        /// </summary>
        public bool IsValid => this.CertificateChain != null;
        public abstract IEnumerable<X509ChainStatusFlags> Status { get; }
        protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIACertificateChainTraceFlag));
        protected virtual bool ShowSummary => ClassTrace.IsTraceEnabled(typeof(DORLERIACertificateSummaryTraceFlag));
        protected virtual bool IgnoreCertStore => ClassTrace.IsTraceEnabled(typeof(DORLERIACertificateIgnoreCertStoreTraceFlag));
        protected virtual bool ShowWarnings => this.Verbose;      // note: verbose automatically invokes warnings 

        public override string ToString() => this.GetType().Name;

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            // The header pads the type name from ToString to 30 characters, left-aligned, so
            // messages from different validators line up.
            if (condition) Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected void Trace(bool condition, string message, params object[] data)
        {
            this.Trace(condition, LogSeverity.Information, message, data);
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if(condition) this.Trace(true, LogSeverity.Warning, message, data);
        }

        protected void Warning(string message, params object[] data)
        {
            this.Trace(true, LogSeverity.Warning, message, data);
        }

        protected string TruncateNameForTrace(string argument)
        {
            argument = argument ?? String.Empty;
            // Strings of up to 40 characters pass through unchanged; longer ones keep 37
            // characters plus three dots, so a 50-character subject becomes exactly 40. Null
            // becomes empty.
            argument = (40 < argument.Length) ? argument.Substring(0, 37) + "..." : argument;
            return argument;
        }

        protected virtual void PostValidateChain(X509Certificate2[] list, X509Chain chain)
        {
        }

        public bool Build()
        {
            bool ans;
            try
            {
                // Build reports only whether this getter threw, so a null chain still gives true
                // here while IsValid gives false.
                _ = CertificateChain;
                ans = true;
            }
            catch (Exception ex)
            {
                this.Warning("W4812-07: chain validation failed: " + ex.Message, ex);
                ans = false;
            }
            return ans;
        }

    }
}

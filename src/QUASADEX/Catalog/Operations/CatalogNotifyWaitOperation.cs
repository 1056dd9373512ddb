using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using Common;
using Cube;
using Cube.Interface;
using System;
using System.Threading;
using QUASADEX.Operations;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Implements CATALOG NOTIFY WAIT.
    /// </summary>
    internal class CatalogNotifyWaitOperation : CatalogOperation
    {
        #region "lifecycle"

        /// <summary>
        /// Instantiates the operation.
        /// </summary>
        /// <param name="ec"></param>
        public CatalogNotifyWaitOperation(IExecutionContext ec, OperationJournalWriter journal = null)
            : base(ec, journal)
        {
            // Handle and timeout both read Node, so WithNode must be called before Execute.
            _handle = new System.Lazy<IAttachmentHandle>(ValidateHandle);
            _timeout = new System.Lazy<double>(ValidateTimeout);
        }

        /// <summary>
        /// Gets the operation node.
        /// </summary>
        protected CatalogNotifyWaitCommand Node { get; private set; }

        /// <summary>
        /// Gets the attachment.
        /// </summary>
        /// <exception cref="System.ArgumentException"></exception>
        protected IAttachmentHandle Handle
        {
            get => _handle.Value;
        }
        private readonly System.Lazy<IAttachmentHandle> _handle;

        /// <summary>
        /// Gets the timeout in seconds.
        /// </summary>
        protected double Timeout
        {
            get => _timeout.Value;
        }
        private readonly System.Lazy<double> _timeout;


        #endregion

        #region "operation building"

        /// <summary>
        /// Remembers the node for the operation.
        /// </summary>
        public CatalogNotifyWaitOperation WithNode(CatalogNotifyWaitCommand node)
        {
            // WithNode also sets the source from the node catalog, so it has to be called before
            // anything reads the source.
            this.Node = node;

            this.SetSource(this.Node.Catalog);

            return this;
        }

        /// <summary>
        /// Validates the timeout value.
        /// </summary>
        private double ValidateTimeout()
        {
            // A null timeout means 5 seconds.
            var timeout = base.ExpressionConverter.ConvertToDouble(EC, Node.Timeout ?? 5.0);

            return timeout;
        }

        /// <summary>
        /// Validates the attachment handle.
        /// </summary>
        /// <exception cref="System.ArgumentException"></exception>
        private IAttachmentHandle ValidateHandle()
        {
            var arg = Node.Argument;

            while (true)
            {
                if (arg is IAttachmentHandle handle) return handle;

                if (arg is IAssetIdentifier)
                {
                    // An asset identifier is narrowed to an attachment handle and checked again;
                    // any other result ends with ArgumentException.
                    arg = new Converter.Rules.AssetIdentifierMultiExtractionRule(new[] { typeof(IAttachmentHandle) }).Apply(EC, arg);
                    continue;
                }

                throw new System.ArgumentException("E2948-21: catalog notify argument [" + arg + "] was not accepted."); 
            }            
        }

        #endregion

        #region "execute"

        /// <summary>
        /// Waits for a notification on the attachment.
        /// </summary>
        /// <exception cref="System.TimeoutException"></exception>
        public object Execute()
        {
            // The event is set by the callback, and any single notification ends the wait.
            var signal = new ManualResetEvent(false);

            try
            {
                Log.Highlight("M2948-24: notify wait [{0}] ...", this.Handle);

                this.Handle.Subscribe(u =>
                {
                    Log.Highlight("M2948-23: received notify {0} ...", u.To7String());

                    try
                    {
                        signal.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The wait has already ended; nothing is waiting for this notification.
                    }
                });

                // Seconds are turned into milliseconds and cut to an int; for example 2.5 gives
                // 2500.
                if (!signal.WaitOne((int)(1000 * this.Timeout)))
                {
                    throw new System.TimeoutException("E2948-75: CUBE notify waiter timeout.");
                }
            }
            finally
            {
                // The subscription is never removed, so a late notification may reach the callback
                // after the event is disposed; the callback ignores that case.
                signal.Dispose();
            }

            // return

            object result = null;

            // Success always returns null; a timeout surfaces as TimeoutException.
            return result;
        }

        #endregion
    }
}

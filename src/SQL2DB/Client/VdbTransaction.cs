/*
 * Wraps one engine transaction on its own logical connection. The constructor opens that
 * connection through the lazy LC and runs TransactionBegin. Commit or Rollback runs
 * TransactionComplete, and ending the transaction disposes the object, which closes the logical
 * connection. Disposing a transaction that is still open rolls it back first, so a using block
 * without Commit ends in rollback.
 */
using System;
using System.Data;
using Common;

namespace SQL2DB.Client {
   using Diagnostics;
   using Interfaces;
   using Op.Statements;


   /// <summary>
   /// IDbTransaction implmentation. The implementation provides direct control to dotnet data provider implementation.
   /// </summary>
   /// <threadsafey static="true" instance="false" />
   internal class VdbTransaction : IDbTransaction {
      private readonly VdbConnection _connection;
      /// <summary>
      /// Opens the logical connection on first access, and the constructor's begin statement is
      /// that first access.
      /// </summary>
      private readonly Lazy<Object> _lc;
      private bool _disposed;

      // Public Properties:
      public IDbConnection Connection {
         get;
         private set;
      }

      public IsolationLevel IsolationLevel {
         get { return System.Data.IsolationLevel.Unspecified; }
      }

      protected bool IsOpen {
         get;
         private set;
      }

      protected IDataEngineAdapter Statement {
         get { return _connection.Statement; }
      }

      internal Object LC {
         get { return _lc.Value; }
      }

      public VdbTransaction(VdbConnection parent) {
         if (parent == null) throw new ArgumentNullException("parent");

         _connection = parent;
         this.Connection = parent;
         _lc = new Lazy<Object>(this.ValidateLC);
         this.ExecuteStatement(new TransactionBegin());
         this.IsOpen = true;
      }

      protected bool Verbose {
         get { return ClassTrace.IsTraceEnabled(typeof(VdbClientVerboseTraceFlag)); }
      }

      protected void Trace(bool condition, string message, params object[] data) {
         if (condition) {
            Log.Create(VdbTraceLevels.VerboseClientClass).
               WithHeader("[{0,-30}] {1}", this, message).
               WithData(data).
               Submit();
         }
      }

      private Object ValidateLC() {
         var x = Statement.OpenConnection();
         Trace(Verbose, "M4410-14: using [" + x + "]");
         return x;
      }

      // IDisposable:
      public void Dispose() {
         // Rollback ends in Dispose itself. EndTransaction clears IsOpen before calling Dispose,
         // so the inner call skips this branch and closes the connection. The _disposed flag then
         // turns the rest of the outer call into a no-op.
         if (this.IsOpen) {
            this.Rollback();
         }
         if (!_disposed) {
            _disposed = true;
            if (_lc.IsValueCreated) {
               Trace(Verbose, "M4410-15: close [" + _lc.Value + "]");
               Statement.CloseConnection(_lc.Value);
            }
         }
      }

      // IDbTransaction:
      public void Commit() {
         if (this.IsOpen) {
            this.EndTransaction(true);
         }
         else {
            // Rollback does nothing on a closed transaction, but a second Commit is an error.
            throw new InvalidOperationException("E4222-25: transaction is not currently open.");
         }
      }

      // IDbTransaction:
      public void Rollback() {
         if (this.IsOpen) {
            this.EndTransaction(false);
         }
      }


      // helpers:
      private void ExecuteStatement(object argument) {
         // Each statement of this transaction carries the same logical connection, so begin and
         // complete run on one engine connection.
         EngineExecuteOptions options = new EngineExecuteOptions { LogicalConnection = this.LC };
         Statement.Execute(argument, options);
      }

      private void EndTransaction(bool commit) {
         // If the complete statement throws, IsOpen stays true and the connection stays open, so a
         // later Dispose attempts a rollback.
         this.ExecuteStatement(new TransactionComplete(commit));
         // done:
         this.IsOpen = false;
         // dispose:
         this.Dispose();
      }
   }
}

/*
 * IDbConnection over an engine adapter that is resolved on first use: either the adapter passed
 * in, or one from the pool obtained by parsing ConnectionString. Open opens the adapter only when
 * it reports closed. Close and Dispose only call the pool's ReleaseAdapter for an adapter this
 * connection created and never close it, so State can still read Open afterwards. Commands and
 * transactions are built against this connection, and command timings flow back through
 * ReportCall.
 */
using System;
using System.Data;

using Common;

using SQL2DB.Diagnostics;

namespace SQL2DB.Client
{
	public sealed class VdbConnection : IDbConnection, IServiceProvider
	{
		private readonly IDataEngineAdapter _cshared;
		private readonly Lazy<IDataEngineAdapter> _adapter;
		private IDataEngineAdapter _ccreated;

		public string ConnectionString { get; set; }

		public int ConnectionTimeout { get; set; }

		public string Database { get; set; }

		internal IDataEngineAdapter Statement => _adapter.Value;

		public VdbConnection()
		{
			// ConnectionString is read only when Statement is first used. It must be set before
			// then, and later changes have no effect.
			this._adapter = new Lazy<IDataEngineAdapter>(() =>this.CreateAdapter());
		}

		public VdbConnection(IDataEngineAdapter adapter)
		{
			_cshared = adapter;
			// Passing null falls back to parsing ConnectionString.
			this._adapter = new Lazy<IDataEngineAdapter>(()=> this._cshared ?? this.CreateAdapter());
		}

		public VdbConnection(string connectionstring) : this() => this.ConnectionString = connectionstring;
		private bool Verbose => ClassTrace.IsTraceEnabled(this.GetType());

		private void Trace(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		private IDataEngineAdapter CreateAdapter()
		{
			// Remembered so that Close touches only an adapter this connection obtained itself,
			// not a shared one.
			_ccreated = new ConnectionStringParser().ParseConnectionString(this.ConnectionString);

			Trace(this.Verbose, "M4273-15: VDB using adapter [" + _ccreated + "].");

			return _ccreated;
		}

		public IDbTransaction BeginTransaction(IsolationLevel il) => new VdbTransaction(this);

		public IDbTransaction BeginTransaction() => new VdbTransaction(this);

		public void ChangeDatabase(string databaseName)
		{
			throw new NotImplementedException();
		}

		public IDbCommand CreateCommand() => new VdbCommand(this);

		public void Open()
		{
			if (false == this.Statement.IsOpen)
			{
				Trace(this.Verbose, "M4273-15: VDB open ...");
				this.Statement.Open();
			}
		}

		public void Close()
		{
			if (null != this._ccreated)
			{
				Trace(this.Verbose, "M4273-15: VDB close.");
				ConnectionPool.Instance.ReleaseAdapter(this._ccreated);
				// Statement keeps returning the same adapter after this, because the Lazy has
				// cached it.
				_ccreated= null;
			}
		}

		public ConnectionState State => GetConnectionState();

		public System.Data.DataTable GetSchema()
		{
			throw new NotImplementedException("E4460-14: TODO: VdbConnection.GetSchema");
		}

		public void Dispose() => this.Close();

		public object GetService(Type stype)
		{
			// For example, GetService(typeof(IDbConnection)) returns this connection.
			if (stype.IsAssignableFrom(this.GetType()))
			{
				return this;
			}
			else if (stype == typeof(IDataEngineAdapter))
			{
				return this.Statement;
			}

			return null;
		}

		internal void ReportCall(VdbCallReport report)
		{
			VdbStatisticsCollector.Instance.ReportCall(report);
		}

		private ConnectionState GetConnectionState()
		{
			ConnectionState result;

			// Reports Closed without touching Statement, so reading State never triggers
			// connection-string parsing.
			if (false == _adapter.IsValueCreated)
			{
				result = ConnectionState.Closed;
			}
			else
			{
				result = this.Statement.IsOpen ? ConnectionState.Open : ConnectionState.Closed;
			}

			return result;
		}
	}
}

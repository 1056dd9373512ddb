// STAND-IN for the SQL2DB data engine. The engine (statement compiler and virtual machine) lives
// in the native engine library LIBDB.DLL / libdb.so, which is not in this repository. This
// stand-in keeps the adapter's own state (open, logical connections, settings) and opens the
// library's virtual machine when the library is installed; compiling and executing statements
// is refused.
using System;
using System.Collections.Generic;
using System.Threading;

using Security.P4363;

using SQL2DB.BlockDevices;
using SQL2DB.Interfaces;
using SQL2DB.Interop;
using SQL2DB.Parser;

namespace SQL2DB.Engine
{
	public class InProcessDataEngineAdapter : IInProcessDataEngineAdapter
	{
		private IntPtr _vm;
		private int _lcseed;

		public string FilesDirectory { get; set; }

		public string BlockDeviceDriver { get; set; }

		public string CatalogName { get; set; }

		public string SchemaDLL { get; set; }

		public ProtectionParameters Protection { get; set; }

		public bool UnMountOnClose { get; set; }

		public bool IsOpen { get; private set; }

		public void Open()
		{
			if (!LibraryInstaller.IsLibraryInstalled)
			{
				throw new NotSupportedException("E5141-03: SQL2DB database library unavailable.");
			}

			int rc = VirtualMachine.VdbOpen(out _vm);
			if (0 != rc)
			{
				throw new InvalidOperationException("R5148-05: database library open failed (" + rc + ").");
			}

			IsOpen = true;
		}

		public object OpenConnection() => new LogicalConnection(Interlocked.Increment(ref _lcseed));

		public void CloseConnection(object lc)
		{
		}

		public IDataEngineCodelet GetProcedureCodelet(string name) => throw Refused();

		public IDataEngineCodelet GenerateDynamicCode(IList<IParameterInfo> parameters, string text, SQLParserOptions options) => throw Refused();

		public IDataEngineResult Execute(object command, EngineExecuteOptions options) => throw Refused();

		public void Dispose()
		{
			if (IsOpen)
			{
				IsOpen = false;
				VirtualMachine.VdbClose(_vm);
			}
		}

		public override string ToString() => GetType().Name + "(" + CatalogName + ")";

		private static Exception Refused() => new NotSupportedException("E5141-04: the SQL2DB engine is not part of this build.");
	}
}

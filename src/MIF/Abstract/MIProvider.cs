/*
 * Builds the reply to a status request: a new status record flagged as coming from a provider,
 * carrying this process's ID and the program name held by the manager singleton.
 */
using System;
using System.Diagnostics;

using MIF.Data;
using MIF.Extensions;

namespace MIF.Abstract
	{
	public abstract class MIProvider :
		MISourceBase
		{
		public MIStatus Status(MIStatus argument)
			{
			var response = CreateStatusResponse();
			return response;
			}

		private MIStatus CreateStatusResponse()
			{
			MIStatus ms = new MIStatus();
			ms.Flags = MIStatusFlags.Provider;
			ms.ProcessID = Process.GetCurrentProcess().Id;
			ms.ProgramName = MIManager.Instance.ProgramName;
			return ms;
			}
		}
	}

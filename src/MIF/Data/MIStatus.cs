/*
 * Status record derived from MIPDU, holding program name, version and package, MIStatusFlags,
 * process id and start time.
 */
using MIF.Abstract;
using Common;
using System;
using MIF.Data.Attributes;

namespace MIF.Data
{
	/// <summary>
	/// Provider status information.
	/// </summary>
	public class MIStatus : MIPDU
	{
        public string ProgramName;

        public MIStatusFlags Flags;

        public int ProcessID;

        public DateTime StartTime;

        public string ProgramVersion;

        public string ProgramPackage;
	}
}

/*
 * Implements "status", which prints a diagnostic snapshot in sections. The sections cover actual
 * parameters, general environment and runtime details, database library status, block device
 * containers, the "@" inventory collection and the application server. Each section is an
 * anonymous object rendered with ToDebugString. The optional sections print only when their source
 * is present or non-empty. Directory paths pass through NormalizePath so their separators match
 * the current platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Configuration;
using DORLERIA.Repositories;
using SQL2DB.BlockDevices;
using Communication.Server.HTTP.Implementation.Server;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DORLERIA.Shell.Model;

[CommandName("status")]
internal class StatusInstruction : Abstract.InstructionModel
{
	public static StatusInstruction Parse(IEnumerable<string> tokens)
	{
		return new();
	}


	public override void Execute(IInstructionContext ic)
    {
		ic.Print($"D4810-12: actual parameters:\n{ic.Parent.ActualParameters.ToDebugString()}", LogSeverity.Notice);
        ic.Print(
		  $"D4810-13: general status:\n" +
		  new
		  {
				// Session falls back to "anonymous" when there is no security context, and Home is
				// null when there is no repository.
				ICPath	= ic.Parent.ConfigurationFile,
				Session = ic.GetSecurity()?.UserName ?? "anonymous",
				Home	= ic.GetRepository()?.Location,
				SecDir	= NormalizePath(DORLERIAConfiguration.SecurityDirectory),
				SetDir	= NormalizePath(DORLERIAConfiguration.SettingsDirectory),
				ConDir	= NormalizePath(ic.Parent.ContainerLocation),
				Cache	= RepositoryManager.Instance.LocalStreamCache.PhysicalLocation,
				Version = Environment.Version,
				Runtime = RuntimeInformation.FrameworkDescription,
				AProc	= RuntimeInformation.OSArchitecture,
				OSDesc  = RuntimeInformation.OSDescription,
				OSArch	= Environment.Is64BitProcess ? 64 : 32,
				OSVers	= Environment.OSVersion.ToString(),
				CLRVer	= GetDotNetVersion(),
				PathSep = Path.DirectorySeparatorChar,
				IsWksp  = ic.IsWorkspaceCreated
            }.ToDebugString(), LogSeverity.Notice);

		// Printed only when a database library status is available.
		if (ic.Parent.LIBDBStatus is { } status)
			ic.Print($"D4810-06: database library status:\n{status.ToDebugString()}", LogSeverity.Notice);

		// Materialised once, so the emptiness check and the loop see the same snapshot.
		var c = BlockDeviceManager.Instance.Containers.ToList();

		if (c.Any())
		{
			ic.Print("D4810-10: block device containers:", LogSeverity.Notice);

			// Keys are padded to 30 characters so the physical paths line up in a column. Longer
			// keys are not cut.
			foreach (var e in c)
				ic.Print($"D4810-11: {e.ContainerKey.PadRight(30)}|{e.PhysicalPath}", LogSeverity.Notice);
		}

		if (ic.Collections.OpenCollection(["@"], false) is { } inv)
			ic.Print($"D4582-05: workspace inventory collection:\n" +
				new
				{
					// Both caching fields are null when CachingStatus is null, and the section
					// still prints.
					Connectionstring  = inv.CachingStatus?.ConnectionString,
					ContainerFile = NormalizePath(inv.CachingStatus?.ContainerFile),
					URI           = inv.CollectionURI
				}.ToDebugString(), LogSeverity.Notice);

		// Server details are shown only when an application server exists, whether or not it is
		// running.
		if (ic.Parent.Server is { } se)
			ic.Print($"D5147-04: application server status:\n" +
				new
				{
					Location  = se.Location,
					Status	  = se.IsRunning ? "running" : "NOT running",
					Address   = se.Address.ToString(),
				}.ToDebugString(), LogSeverity.Notice);
    }

	/// <summary>
	/// On a backslash platform, forward slashes become backslashes, so "C:/data/x" becomes
	/// "C:\data\x". Elsewhere the reverse applies. Null stays null.
	/// </summary>
	private string ? NormalizePath(string ? argument)
    {
        return '\\' == Path.DirectorySeparatorChar ? argument?.Replace(@"/", @"\") : argument?.Replace(@"\", @"/");
    }

    /// <summary>
    /// Scans the loaded modules for clr.dll, ignoring case, and returns the product version of the
    /// first match. If no such module is loaded, the result is null despite the non-nullable return
    /// type.
    /// </summary>
    private string GetDotNetVersion()
    {
        string? result  = null;
        var     process = Process.GetCurrentProcess();

        foreach (ProcessModule m in process.Modules)
		{
			if (m.ModuleName.Equals("clr.dll", StringComparison.OrdinalIgnoreCase))
			{
				result = m.FileVersionInfo.ProductVersion;
				break;
			}
		}

		return result!;
    }
}

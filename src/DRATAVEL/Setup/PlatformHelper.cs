#define xTRACE
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Common;
using Platform.Services;
using Platform.Services.Data;

namespace DRATAVEL.Setup
{
	/// <summary>
	/// Provides primitives for operating system platform specific operations.
	/// </summary>
	public class PlatformHelper
	{
		[DllImport("libc")]
		static extern uint geteuid();

		/// <summary>
		/// Determines whether or not the current process is using administrative (elevated) permissions.
		/// </summary>
		public static Boolean IsProcessElevated()
		{
			var result=false;
			// PlatformID values below Unix are the Windows family, checked by the Administrator
			// role; on Unix root is effective user id 0; other platforms are treated as elevated.
			if((Int32)Environment.OSVersion.Platform<(Int32)PlatformID.Unix) {
				using(var wi=WindowsIdentity.GetCurrent()) {
					var wp=new WindowsPrincipal(wi);
					result=wp.IsInRole(WindowsBuiltInRole.Administrator);
				}
			}
			else if(Environment.OSVersion.Platform==PlatformID.Unix) {
				result=(0==geteuid());
			}
			else {
				result=true;
			}
			return result;
		}

		/// <summary>
		/// Get the status of the CUBE repository service.
		/// </summary>
		public static ServiceStatus GetRepositoryServiceStatus(String servicename)
		{
			var installer=new ServiceInstallerFactory();
			return ServiceInstallerFactory.GetServiceInstaller().QueryStatus(servicename);
		}

		/// <summary>
		/// Install using the service manager of the operating system, e.g. Windows SCM.
		/// </summary>
		public static void InstallRepositoryService(String servicename, String workingdirectory, String configfile = null, String displayname = null)
		{
			// On Windows the service must launch an executable, so the entry assembly path is
			// switched to its .exe form.
			var ep=Assembly.GetEntryAssembly().Location;
			if(!OperatingSystemDetector.IsUnix) {
				ep=Path.ChangeExtension(ep, ".exe");
			}

			var cmdline=QuoteForCommandLine(ep)+" --raas --service "+QuoteForCommandLine(servicename)+" -d "+QuoteForCommandLine(workingdirectory);
			if(configfile!=null) {
				cmdline=cmdline+" -c "+QuoteForCommandLine(configfile);
			}

			var installer=ServiceInstallerFactory.GetServiceInstaller();
			installer.InstallService(cmdline, servicename, displayname);

		}
		public static String QuoteForCommandLine(String argument)
		{
			// Only arguments containing whitespace are quoted; embedded quote characters are left
			// as they are.
			if(new Regex("\\s").IsMatch(argument)) {
				argument="\""+argument+"\"";
			}
			return argument;
		}
		public static void CloseServicePointConnections(String uri)
		{
			// Closes pooled connections in the default group so later requests to this URI open
			// fresh ones.
			var sp=ServicePointManager.FindServicePoint(uri, null);
			if(sp!=null) {
				sp.CloseConnectionGroup(String.Empty);
			}
		}
	}
}

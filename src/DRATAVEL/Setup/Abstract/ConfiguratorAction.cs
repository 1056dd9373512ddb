/*
 * Base of every setup step. A step gets its configurator through WithConfigurator or the
 * Configurator property, and Execute runs the subclass's ExecuteOverride. P, Repository, CreateIC
 * and TryOpenCredential all read through Configurator, so it must be set before Execute is called.
 * The helpers give steps a shared way to log with the step's type name as header, to fail with
 * ApplicationException, and to open the repository credential when one is configured.
 */
#region -- using --

using System.Threading.Tasks;

using DORLERIA;
using DORLERIA.Security.Data;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;

using Common;

using DRATAVEL.Configuration;
using DRATAVEL.Data;
using DRATAVEL.Diagnostics;
using DRATAVEL.Security;

using Security;
using Security.Context;

#endregion

namespace DRATAVEL.Setup.Abstract
{
	internal abstract class ConfiguratorAction
	{
		protected abstract Task ExecuteOverride();

		public CUBEConfigurationParameters P => Configurator.P;

		public IRepositoryLocator Repository => Configurator.Repository;

		public IConfiguratorToAction Configurator { get; set; }

		protected bool ShowValidation => false;

		/// <summary>
		/// True only while the configurator trace flag is enabled; steps pass it as the condition
		/// of Trace so detail is logged only on demand.
		/// </summary>
		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DRATAVELConfiguratorTraceFlag));
		public override string ToString() => GetType().Name;

		protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if (condition == true)
			{
				// The header pads the step name from ToString to 30 characters, left-aligned, so
				// messages from different steps line up.
				Log
				.Create(severity)
				.WithHeader("[{0,-30}] {1}", this, message)
				.WithData(data)
				.Submit();
			}
		}

		protected void Trace(bool condition, string message, params object[] data)
		{
			if (condition == true)
			{
				// The short form always logs at Verbose severity.
				Trace(true, LogSeverity.Verbose, message, data);
			}
		}

		protected void Check(bool condition, string message)
		{
			if (condition == false)
			{
				throw new System.ApplicationException(message);
			}
		}

		public ConfiguratorAction WithConfigurator(IConfiguratorToAction configurator)
		{
			this.Configurator = configurator;
			return this;
		}

		public Task Execute()
		{
			return ExecuteOverride();
		}

		protected IInstructionContextHolder CreateIC()
		{
			return Configurator.Shell.CreateInstructionContext();
		}

		protected ISecurityContext TryOpenCredential()
		{
			// Returns null both when no repository certificate is configured and when opening it
			// throws. The failure is only logged as a warning, so callers must treat null as no
			// credential.
			ISecurityContext result = null;
			try
			{
				string test = this.P.RepositoryCertificate;
				if (test != null)
					result = HostCertificateLoader.OpenCredential(Configurator.Protection, test, Configurator.WorkingDirectory);
			}
			catch (System.Exception x)
			{
				Trace(true, LogSeverity.Warning, "W5004-08: credential access failed:", x);
			}

			return result;
		}
	}
}

/*
 * Defines the setup type set as a composite of its own command and wizard types plus one nested
 * set of setup status stereotypes. SetupCommandTypeSet hands itself to
 * CompositeTypeSetHelper.GetAllTypes, which receives the instance and with it access to both
 * GetAdditionalTypes and GetTypeSets. GetTypeSets supplies SetupStatusTypeSet, whose static array
 * lists the stereotype and status types.
 */
using System;
using System.Collections.Generic;

using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Routing;
using QUASADEX.Commands.Routing.Results;
using QUASADEX.Commands.Server.Parameters;
using QUASADEX.Commands.Setup;
using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Server.Proxy;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.OpenIdentity;
using QUASADEX.Commands.Security.Protection;
using QUASADEX.StereoTypes.Security;
using QUASADEX.StereoTypes.Mail;
using Common.Exceptions;
using QUASADEX.Commands.Setup.Results;
using QUASADEX.StereoTypes.Setup;

namespace QUASADEX.Configuration.CommandTypeSets
{
	public class SetupCommandTypeSet: ICompositeTypeSet	{
		public IEnumerable<Type> GetTypes()
		{
			// Combining is left to the shared helper, so this set is assembled by the same call as
			// PublicationElementTypeSet.
			return CompositeTypeSetHelper.GetAllTypes(this);
		}
		
		/// <summary>
		/// A lazy iterator of 22 entries covering the setup commands, the status and installation
		/// results, and the wizard rendering, input, progress and login types.
		/// </summary>
		public IEnumerable<Type> GetAdditionalTypes()
		{
			yield return typeof(SetupCommand);
			yield return typeof(SetupStartCommand);
			yield return typeof(SetupWizardCommand);
			yield return typeof(SetupStatusCommand);
			yield return typeof(SetupUpdateCommand);
			yield return typeof(SetupInstallCommand);
			yield return typeof(SetupVersionCommand);
			yield return typeof(SetupConfigureCommand);
			yield return typeof(SetupUninstallCommand);
			yield return typeof(SetupWizardStereoType);
			yield return typeof(SetupStatusResult);
			yield return typeof(SetupWizardRendering);
			yield return typeof(SetupInstallationStatus);
			yield return typeof(SetupInstallationStatusCollection);
			yield return typeof(SetupWizardInput);
			yield return typeof(SetupWizardTextInput);
			yield return typeof(SetupWizardBooleanInput);
			yield return typeof(SetupWizardCfslCommandInput);
			yield return typeof(SetupWizardProgress);
			yield return typeof(SetupWizardLogin);
			yield return typeof(SetupWizardMalformedDescriptorInput);
			yield return typeof(SetupWizardSubscriberProbeInput);
		}

		/// <summary>
		/// Yields a new SetupStatusTypeSet on each enumeration. That type is internal, so code
		/// outside this assembly cannot name it and sees it only as an ITypeSet.
		/// </summary>
		public IEnumerable<ITypeSet> GetTypeSets()
		{
			yield return new SetupStatusTypeSet();
		}
	}

	internal class SetupStatusTypeSet: ITypeSet {
		/// <summary>
		/// Static and readonly, so all instances share one array of ten types. GetTypes returns it
		/// directly, in the order written.
		/// </summary>
		private static readonly Type[] _types = 
		{
			typeof(SetupStereoType),
			typeof(SetupStatusStereoType),
			typeof(SetupIntermediateStatusStereoType),
			typeof(SetupPreparing),
			typeof(SetupNotInstalled),
			typeof(SetupInactive),
			typeof(SetupInstalling),
			typeof(SetupConfiguration),
			typeof(SetupReady),
			typeof(SetupFailed),
		};
		
		public IEnumerable<Type> GetTypes() { return _types; }		
	}
}

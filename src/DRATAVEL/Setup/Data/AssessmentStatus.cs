/*
 * Plain set of public fields filled in by AssessmentGenerator; every flag starts false and stays
 * false when its check is skipped or fails.
 */
#define TRACE
using System;

namespace DRATAVEL.Setup.Data
{
	/// <summary>
	/// Represents the status discovered by the CUBE configurator.
	/// </summary>
	public class AssessmentStatus
	{
		public Boolean IsElevationActive;
		public Boolean IsDatabaseAvailable;
		public Boolean IsConfigurationValid;
		public Boolean IsHostNameResolved;
		public Boolean IsCertificateAvailable;
		public Boolean IsCertificateTrustedName;
		public Boolean IsServiceInstalled;
		public Boolean IsServiceRunning;
		public Boolean IsConnectionWorking;
		public Boolean IsUserManifestPublished;
		public Boolean IsRepositoryManifestPublished;
		public Boolean IsPublicPostingEnabled;
		public Boolean IsVoucherCodeEnabled;
		/// <summary>
		/// Derived from the flags only after they have all been set.
		/// </summary>
		public AssessmentIndication Indication;
		/// <summary>
		/// Stays null when no credential could be opened.
		/// </summary>
		public String RepositoryKeyIdentifier;
	}
}

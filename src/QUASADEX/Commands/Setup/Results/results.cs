namespace QUASADEX.Commands.Setup.Results
{
  using System.Collections.Generic;

  [Attributes.HtmlConverter("SetupToHtmlConverter")]
  public class SetupInstallationEnumerationResult
  {
    public List<SetupInstallationStatusCollection> Collections = 
      new List<SetupInstallationStatusCollection>();
  }
  
  [Attributes.HtmlConverter("SetupToHtmlConverter")]
  public class SetupInstallationStatus
  {
    // The identifying URI assigned to the instance (case-sensitive, from
    // registration).

    [Attributes.HtmlCellClass("installation-uri")]
    [Attributes.HtmlHiddenCell]
    public string URI;

    // The relative URI for the registration: $SCOPE::PRODUCT/VERSION/PLATFORM.
    
    public string RelativeURI;

    // The directory where the instance is located.

    [Attributes.HtmlHiddenCell]
    public string DirectoryName;

    // Relevant installation options.

    [Attributes.HtmlCellClass("installation-action-names")]
    [Attributes.HtmlHiddenCell]
    public object[] Actions;

    // The details on the current installed package, if any.

    [Attributes.HtmlHiddenCell]
    public Deployment.PackageReference Current;

    // The version of the installed instance.

    public string Version;

    // Service name, if applicable.

    [Attributes.HtmlCellClass("installation-service-name")]
    public string ServiceName;
    
    // The service state.
    
    [Attributes.HtmlHiddenCell]
    public ObjectState ServiceState;

		/// <summary>
		/// Status of the installation as its own stereotype, kept apart from GeneralState.
		/// </summary>
		public StereoTypes.Setup.SetupStatusStereoType Status;

		// The installation state.

		public ObjectState GeneralState;
    
    // The package being actively processed; if state is non-idle.

    public string PackageName;

    // The branch for an update or install, if applicable.

    public object SourceBranch;

    // The catalog for an update or install, if applicable.

    public object SourceCatalog;

    // Progress information, if installation is active.

    public string Progress;

    // An error result, if an installation error occurred.

    public object Error;

    public string Options;
  }

  [Attributes.HtmlConverter("SetupToHtmlConverter")]
  public class SetupInstallationStatusCollection : RecordSource<SetupInstallationStatus>
  {
    /// <summary>
    /// Location names the directory these installations were enumerated from.
    /// </summary>
    public List<SetupInstallationStatus> Items = new List<SetupInstallationStatus>();
    public string Location;
    
    public override System.Collections.Generic.IEnumerable<object> GetRecords()
    {
      return Items;
    }
  }
}

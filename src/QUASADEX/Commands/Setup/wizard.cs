namespace QUASADEX.Commands.Setup
{
	public class SetupStatusResult
	{
    /// <summary>
    /// When false, Script is not expected to hold a runnable script.
    /// </summary>
    public bool IsAvailable;
    public string Script;
	}

	public abstract class SetupWizardInput
	{
    public string Label;
    public string Name;
    public object DefaultValue;
    public string Chooser;
	}
	
	public class SetupWizardTextInput : SetupWizardInput { }
	public class SetupWizardBooleanInput : SetupWizardInput { }
	public class SetupWizardCfslCommandInput : SetupWizardInput { }
	
	public class SetupWizardMalformedDescriptorInput : SetupWizardInput
	{
    /// <summary>
    /// Carries the parse error so the wizard can show why the descriptor was rejected.
    /// </summary>
    public Commands.Errors.ErrorInfo Error;
	}

  // A login request for admin privileges

	public class SetupWizardLogin : SetupWizardInput { }
 
 	public class SetupWizardSubscriberProbeInput : SetupWizardInput
  {
    public string SubscriberName;
  }
  
  // A rendering with a progress indication and possibly status messages to be rendered
  // in microdoc series alongside the progress rendering.
  
  public class SetupWizardProgress
  {
  }

	[Attributes.HtmlConverter("SetupToHtmlConverter")]
	public class SetupWizardRendering : Workspace.WorkspaceRendering
	{
		public string Header;
		/// <summary>
		/// CanBack and CanNext tell the renderer which navigation buttons to enable.
		/// </summary>
		public bool CanBack;
		public bool CanNext;
		/// <summary>
		/// Holds the mixed input elements, such as SetupWizardInput subclasses and progress, in
		/// display order.
		/// </summary>
		public object[] Contents;
	}
}

/*
 * Declares empty marker classes for presentation actions, user interface capabilities, testing,
 * test results, namespace templates, setup states and session termination reasons. None of them
 * has members, so each type carries meaning only through its base class and the attributes placed
 * on it. Abstract intermediate bases group related leaves, such as conclusive versus inconclusive
 * test results, so one type check against a base covers a whole branch.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.StereoTypes.UserInterfaces
{
	#region Presentation
  public abstract class PresentationActionStereoType : StereoType
  {
  }

  /// <summary>
  /// Declares a StereoType for a ExecutableActionStereoType
  /// </summary>
  [SyntaxSpecification]
  [SerializationSyntax( SyntaxIdentifier.ExecutableActionStereoType )]
  public class ExecutableActionStereoType : PresentationActionStereoType    
  {

  }

  /// <summary>
	/// Declares a StereoType for a TemplatePage
	/// </summary>
  [SyntaxSpecification]
  [SerializationSyntax( SyntaxIdentifier.TemplateActionStereoType )]
  public class TemplateActionStereoType : PresentationActionStereoType
  {    
  }

  /// <summary>
  /// Script and style types derive from this base and so are also presentation actions; the default
  /// page type derives straight from the action base instead.
  /// </summary>
  public abstract class PresentationResourceStereoType : PresentationActionStereoType
  {
  }

  /// <summary>
	/// Declares a StereoType for a PresentationDefaultPage
	/// </summary>
  [SyntaxSpecification]
  [SerializationSyntax( SyntaxIdentifier.PresentationDefaultPageStereoType )]
  public class PresentationDefaultPageStereoType : PresentationActionStereoType
  {
  }
     

  /// <summary>
  /// Declares a StereoType for a PresentationScriptStereoType
  /// </summary>
  [SyntaxSpecification]
  [SerializationSyntax( SyntaxIdentifier.PresentationScriptStereoType )]
  public class PresentationScriptStereoType : PresentationResourceStereoType
  {
  }
    

  /// <summary>
  /// Declares a StereoType for a PresentationStyleStereoType
  /// </summary>
  [SyntaxSpecification]
  [SerializationSyntax( SyntaxIdentifier.PresentationStyleStereoType )]
  public class PresentationStyleStereoType : PresentationResourceStereoType
  {
  }
	#endregion


	#region Capability
  public abstract class UserInterfaceCapability : StereoType
  {
  }

  /// <summary>
  /// This is the only concrete capability declared here, and it is marked with SyntaxSpecification
  /// while its abstract base is not.
  /// </summary>
  [SyntaxSpecification]
  public class BrowserUserInterfaceCapability : UserInterfaceCapability
  {
  }
	#endregion
}

namespace QUASADEX.StereoTypes.Testing
{
	#region Testing
  public class TestCaptureStereoType : StereoType { }

  public class TestExecutiveStereoType : StereoType { }

  public class TestProjectBuildStereoType : StereoType { }
	#endregion


	#region TestResult
  /// <summary>
  /// Every result type below derives from this base. The converter is named by a string, so
  /// renaming the converter type does not update this reference.
  /// </summary>
  [HtmlConverter( "TestResultToHtmlConverter" )]
  public abstract class TestResultStereoType : StereoType { }
  public abstract class TestConclusive : TestResultStereoType { }
  /// <summary>
  /// TestNotExecuted is the only concrete inconclusive result here.
  /// </summary>
  public abstract class TestInconclusive : TestResultStereoType { }
  public class TestNotExecuted : TestInconclusive { }
  /// <summary>
  /// Running sits directly under the result base, so it belongs to neither the conclusive nor the
  /// inconclusive branch.
  /// </summary>
  public class TestRunning : TestResultStereoType { }
  /// <summary>
  /// Each conclusive result pairs a serialization identifier with a CSS style name: success, error
  /// and warning.
  /// </summary>
  [SerializationSyntax( SyntaxIdentifier.TestSuccessful )]
  [Style( "success", "css" )]
  public class TestSuccessful  : TestConclusive { }
  [SerializationSyntax( SyntaxIdentifier.TestFailed )]
  [Style( "error", "css" )]
  public class TestFailed : TestConclusive { }
  /// <summary>
  /// Not applicable is classed as conclusive by its base, not as inconclusive.
  /// </summary>
  [SerializationSyntax( SyntaxIdentifier.TestNotApplicable )]
  [Style( "warning", "css" )]
  public class TestNotApplicable : TestConclusive { }
  #endregion
}

namespace QUASADEX.StereoTypes.Templates
{
	#region NamespaceTemplate
  /// <summary>
  /// All four templates below derive directly from this base; only the address book template has
  /// SyntaxSpecification.
  /// </summary>
  public abstract class NamespaceTemplateStereoType : StereoType { }

  public class PrivateNamespaceTemplate : NamespaceTemplateStereoType { }

  public class SharedNamespaceTemplate : NamespaceTemplateStereoType { }

  /// <summary>
	/// Declares a StereoType for a AddressBookNamespaceTemplate.
	/// </summary>
  [SyntaxSpecification]
  public class AddressBookNamespaceTemplate : NamespaceTemplateStereoType
  {
  }

  /// <summary>
	/// Declares a StereoType for a ChatNamespaceTemplate.
	/// </summary>
  public class ChatNamespaceTemplate : NamespaceTemplateStereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Setup
{
	#region Setup
  public class SetupStereoType : StereoType { }

  public abstract class SetupStatusStereoType : SetupStereoType { }

  /// <summary>
  /// Preparing and installing are the two statuses under this base; every other status derives from
  /// the status base directly.
  /// </summary>
  public abstract class SetupIntermediateStatusStereoType : SetupStatusStereoType { }

  public sealed class SetupPreparing : SetupIntermediateStatusStereoType { }

  public sealed class SetupNotInstalled : SetupStatusStereoType { }

  public sealed class SetupInactive : SetupStatusStereoType { }

  public sealed class SetupInstalling : SetupIntermediateStatusStereoType { }

  /// <summary>
  /// Unlike the other leaf statuses, configuration is not sealed, so it can be subclassed further.
  /// </summary>
  public class SetupConfiguration : SetupStatusStereoType { }

  public sealed class SetupReady : SetupStatusStereoType { }

  public sealed class SetupFailed : SetupStatusStereoType { }
	#endregion
}

namespace QUASADEX.StereoTypes.Sessions
{
	#region Session
  /// <summary>
  /// Both concrete reasons carry their own serialization identifier; the abstract base has none.
  /// </summary>
  public abstract class SessionTerminationReason : StereoType
  {
  }

  /// <summary>
  /// Declares a StereoType for a SessionTermination 
  /// </summary>
  /// <seealso cref="SessionDisconnectReason"/>
  [SerializationSyntax( SyntaxIdentifier.ExecutionTargetTerminatesReason )]
  public class ExecutionTargetTerminatesReason : SessionTerminationReason
  {    
  }

  /// <summary>
  /// Declares a StereoType for a SessionTermination 
  /// </summary>
  /// <seealso cref="ExecutionTargetTerminatesReason"/>
  [SerializationSyntax( SyntaxIdentifier.SessionDisconnectReason )]
  public class SessionDisconnectReason : SessionTerminationReason
  {    
  }
	#endregion
}

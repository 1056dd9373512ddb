/*
 * Defines the data exchanged when opening a credential: an open command that carries one parameter
 * object, and a result that carries a status code, a session key, authentication data and user
 * indications. Abstract bases group the request variants and the indication variants. Most
 * variants hold one field or none, so the concrete subclass is what tells one step or notice from
 * another.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Publication.Abstract;
using QUASADEX.Commands.Security.Abstract;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Security.Abstract
{
    public abstract class CredentialCommand : SecurityCommand
    {
    }
}

namespace QUASADEX.Commands.Security.Credentials
{
    public class CredentialManagerGetCommand : CredentialCommand
    {
    }

    /// <summary>
    /// Base of marker types for notices to the user. Of the four subclasses here, only the
    /// submitted-activation-code variant carries data, in Destination.
    /// </summary>
    public abstract class CredentialUserIndication {}

    public class CredentialPasswordNotAcceptedIndication : CredentialUserIndication { }

    public class CredentialActivationCodeSupportedIndication : CredentialUserIndication { }

    public class CredentialActivationCodeSubmittedIndication : CredentialUserIndication
    {
        public object Destination;
    }

    public class CredentialActivationCodeNotAcceptedIndication : CredentialUserIndication
    {
    }

    /// <summary>
    /// Base of the request variants an open command can carry in Parameter. Each subclass holds the
    /// values its step needs, and the begin and confirm activation requests both hold only a
    /// Cryptogram, so only their types set them apart.
    /// </summary>
    public abstract class CredentialOpenParameter { }

    public class CredentialPasswordChallengeRequest : CredentialOpenParameter 
    {
        public object Commitment;
        public object Purpose;
    }

    public class CredentialPasswordVerifyRequest : CredentialOpenParameter
    {
        public object Verifier;
    }

    public class CredentialTokenVerifyRequest : CredentialOpenParameter
    {
        public object Authentication;
    }

    public class CredentialActivateOptionsRequest : CredentialOpenParameter
    {
        public object Capabilities;
    }

    public class CredentialActivateBeginRequest : CredentialOpenParameter
    {
        public object Cryptogram;
    }

    public class CredentialActivateConfirmRequest : CredentialOpenParameter
    {
        public object Cryptogram;
    }

    public class CredentialSessionCommitmentRequest : CredentialOpenParameter
    {
        public string ServiceIdentifier;
    }

    public class CredentialOpenResult
    {
        public CredentialStatusCode Code;
        public string SessionKey;
        public object AuthenticationData;
        public QUASADEX.Interfaces.IIdentityReference AccountIdentity;
        public object[] UserIndications;
    }

    [PermissionRequirement(typeof(MinimalAccess))]
    [CommandSelectionPriority(10)]
    public class CredentialOpenCommand : CredentialCommand
    {
        public string RequestedName;
        public string SessionKey;
        /// <summary>
        /// Holds one of the CredentialOpenParameter subclasses; its runtime type is what
        /// distinguishes the request kinds.
        /// </summary>
        public CredentialOpenParameter Parameter;
        public object AuthenticationData;
        public string ServiceName;
        public string DeviceCID;
    }

    [SerializationSyntax((SyntaxIdentifier)252)]
    [HtmlConverter("PublicationRecordToHtmlConverter")]
    public class CredentialContentElement : PublicationContentElement
    {
    }
}

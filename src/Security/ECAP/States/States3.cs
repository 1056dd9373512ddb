/*
 * States for an anonymous flow. The Interactive states carry CanSetActivationCode or
 * CanSetPassword to mark which input may be supplied while in them.
 */
namespace Security.ECAP.States {
    internal class AnonymousFirstRequest : Pending, AcceptValidation {
    }

    internal class AnonymousRequestSent : Pending, AcceptValidation, AllowCertificate {
    }

    internal class AnonymousResponseProcess : Pending {
    }

    internal class AnonymousActivation : Interactive, CanSetActivationCode {
    }

    internal class AnonymousPassword : Interactive, CanSetPassword {
    }

    internal class AnonymousPasswordSent : Pending {
    }

    internal class AnonymousReceiveCertificate : Pending {
    }

    internal class AnonymousPublishWait : Pending {
    }

    internal class AnonymousReady : Ready {
    }
}

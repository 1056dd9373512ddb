using QUASADEX.Attributes;
using QUASADEX.Commands.Mail.Elements;

namespace QUASADEX.Commands.Identity.Results
{
    /// <summary>
    /// Result of sending an activation message
    /// </summary>
    [HtmlConverter("ActivationToHtmlConverter")]
    public class ActivationSendResult
    {
        /// <summary>
        /// Identifier of the sent message
        /// </summary>
        public MailMessageIdentifier MessageIdentifier;

        /// <summary>
        /// Activation code
        /// </summary>
        public string ActivationCode;

        /// <summary>
        /// Language of the message
        /// </summary>
        public string LanguageCode;
    }

    /// <summary>
    /// Result of an activation validation
    /// </summary>
    public class ActivationValidateResult
    {
        /// <summary>
        /// Whether the validation succeeded
        /// </summary>
        public bool Success;
    }
}

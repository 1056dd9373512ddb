using QUASADEX.Attributes;

namespace QUASADEX.Commands.Identity.Parameters
{
    /// <summary>
    /// Parameters of an activation message
    /// </summary>
    [HtmlConverter("ActivationToHtmlConverter")]
    public class ActivationMessageParameters
    {
        /// <summary>
        /// Activation code
        /// </summary>
        public string ActivationCode;

        /// <summary>
        /// Language of the message
        /// </summary>
        public string LanguageCode;
    }
}

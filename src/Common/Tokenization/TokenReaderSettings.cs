namespace Common.Tokenization
{
    public class TokenReaderSettings
    {
        /// <summary>
        /// Rules a reader starts with; a plain TokenizerRuleCollection when null.
        /// </summary>
        public TokenizerRuleCollection DefaultRuleSet { get; set; }

        /// <summary>
        /// Whether whitespace tokens are left out of what Read returns.
        /// </summary>
        public bool OmitWhitespace { get; set; } = true;

        /// <summary>
        /// Given to the location of every token read.
        /// </summary>
        public string BaseURI { get; set; }
    }
}

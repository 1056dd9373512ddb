using System.Collections.Generic;

using Common.Tokens;

namespace Common.Tokenization
{
    /// <summary>
    /// Reads a text into tokens: a StartOfFile, the tokens its rule set reads, and an EndOfFile.
    /// Tokens are read as they are enumerated, so a rule set pushed meanwhile reads the rest.
    /// </summary>
    public class TokenReader
    {
        private TokenizerRuleCollection _rules;
        private int _position;

        public TokenReaderSettings Settings { get; } = new TokenReaderSettings();

        public IEnumerable<Token> Read(string text)
        {
            text = text ?? "";
            _rules = Settings.DefaultRuleSet ?? new TokenizerRuleCollection();
            _position = 0;

            yield return Locate(new StartOfFile(), text, 0);

            while (_position < text.Length)
            {
                int start = _position;
                Token token = _rules.ReadToken(text, ref _position);

                if (Settings.OmitWhitespace && token is Whitespace)
                {
                    continue;
                }

                yield return Locate(token, text, start);
            }

            yield return Locate(new EndOfFile(), text, text.Length);
        }

        /// <summary>
        /// Reads on with rules, starting again at token, which is read once more.
        /// </summary>
        public void PushRuleSet(TokenizerRuleCollection rules, Token token)
        {
            _rules = rules;

            if (token?.Location is TokenLocation location)
            {
                _position = location.StartPosition;
            }
        }

        private Token Locate(Token token, string text, int offset)
        {
            int line = 1, column = 1;

            for (int i = 0; i < offset; i++)
            {
                if (text[i] == '\n')
                {
                    line++;
                    column = 1;
                }
                else
                {
                    column++;
                }
            }

            token.Location = new TokenLocation(Settings.BaseURI, line, column, offset);
            return token;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

using Common.Tokens;

namespace Common.Tokenization
{
    /// <summary>
    /// Rules that read one token at a position of a text: whitespace, comments (/* */ and -- to
    /// the end of the line), quoted strings, URLs, $variables, words (joined by dashes, dots,
    /// slashes or @ into one token when written without spaces) and single characters. A derived
    /// collection changes what a syntax class reads.
    /// </summary>
    public class TokenizerRuleCollection
    {
        private static readonly Dictionary<char, Func<Token>> _characters = new Dictionary<char, Func<Token>>
        {
            { '(', () => new ParenthesisLeft() },
            { ')', () => new ParenthesisRight() },
            { '[', () => new SquareBracketLeft() },
            { ']', () => new SquareBracketRight() },
            { '{', () => new CurlyBracketLeft() },
            { '}', () => new CurlyBracketRight() },
            { '<', () => new AngleBracketLeft() },
            { '>', () => new AngleBracketRight() },
            { '.', () => new DotSeparator() },
            { '-', () => new DashSeparator() },
            { ',', () => new CommaSeparator() },
            { '/', () => new PathSeparator() },
            { ':', () => new SimpleColonSeparator() },
            { ';', () => new Semicolon() },
            { '|', () => new VerticalBar() },
            { '=', () => new EqualSign() },
            { '+', () => new PlusSign() },
            { '~', () => new Tilde() },
            { '$', () => new Dollar() },
            { '@', () => new AtSign() },
            { '*', () => new Asterisk() },
            { '#', () => new Sharp() },
        };

        /// <summary>
        /// Reads the token that starts at position and moves position past it.
        /// </summary>
        public virtual Token ReadToken(string text, ref int position)
        {
            char c = text[position];
            int start = position;

            if (char.IsWhiteSpace(c))
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                {
                    position++;
                }

                return new Whitespace(text.Substring(start, position - start));
            }

            if (c == '-' && position + 1 < text.Length && text[position + 1] == '-')
            {
                int end = text.IndexOf('\n', position);
                position = end < 0 ? text.Length : end;
                return new Comment(text.Substring(start, position - start));
            }

            if (c == '/' && position + 1 < text.Length && text[position + 1] == '*')
            {
                int end = text.IndexOf("*/", position + 2, StringComparison.Ordinal);
                position = end < 0 ? text.Length : end + 2;
                return new Comment(text.Substring(start, position - start));
            }

            if (c == '\'' || c == '"')
            {
                return ReadQuotedString(text, ref position);
            }

            if (IsWordCharacter(c))
            {
                return ReadWords(text, ref position);
            }

            if (c == '$' && position + 1 < text.Length && (char.IsLetter(text[position + 1]) || text[position + 1] == '_'))
            {
                position++;
                return new Variable("$" + ReadWord(text, ref position).Value);
            }

            position++;
            Func<Token> create;
            return _characters.TryGetValue(c, out create) ? create() : new Character(c.ToString());
        }

        protected static bool IsWordCharacter(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// A word, or words joined by one kind of separator (dash, dot or slash) with a word after
        /// each; words with dots around one @ make an e-mail address.
        /// </summary>
        private Token ReadWords(string text, ref int position)
        {
            var elements = new List<Token> { ReadWord(text, ref position) };
            char joiner = '\0';
            bool email = false;

            if (elements[0] is Identifier && string.CompareOrdinal(text, position, "://", 0, 3) == 0)
            {
                return ReadUrl(elements[0], text, ref position);
            }

            while (position + 1 < text.Length && IsWordCharacter(text[position + 1]))
            {
                char c = text[position];

                if (c == '@' && !email && joiner != '-' && joiner != '/')
                {
                    email = true;
                }
                else if ((c == '-' || c == '.' || c == '/') && (joiner == '\0' || c == joiner) && !(email && c != '.'))
                {
                    joiner = c;
                }
                else
                {
                    break;
                }

                position++;
                elements.Add(_characters[c]());
                elements.Add(ReadWord(text, ref position));
            }

            if (email)
            {
                return new EmailAddress(elements);
            }

            switch (elements.Count == 1 ? '\0' : joiner)
            {
                case '-':
                    return new DashedString(elements);
                case '.':
                    return new DottedString(elements);
                case '/':
                    return new PathString(elements);
                default:
                    return elements[0];
            }
        }

        /// <summary>
        /// The rest of a URL after its scheme, up to a blank, a quote or an angle bracket.
        /// </summary>
        private Token ReadUrl(Token scheme, string text, ref int position)
        {
            int start = position + 3;

            position = start;
            while (position < text.Length && !char.IsWhiteSpace(text[position]) && "<>\"'".IndexOf(text[position]) < 0)
            {
                position++;
            }

            return new UrlString(new Token[]
            {
                scheme, new SimpleColonSeparator(), new PathSeparator(), new PathSeparator(),
                new GeneralString(text.Substring(start, position - start))
            });
        }

        private Token ReadWord(string text, ref int position)
        {
            int start = position;

            while (position < text.Length && IsWordCharacter(text[position]))
            {
                position++;
            }

            string word = text.Substring(start, position - start);

            if (word.All(char.IsDigit))
            {
                return new DecimalInteger(word);
            }

            if (char.IsLetter(word[0]) || word[0] == '_')
            {
                return new Identifier(word);
            }

            return new GeneralString(word);
        }

        /// <summary>
        /// The text up to the next equal quote, or to the end when none follows; its tokens are read
        /// with these rules.
        /// </summary>
        private Token ReadQuotedString(string text, ref int position)
        {
            char quote = text[position];
            int end = text.IndexOf(quote, position + 1);
            string value = end < 0 ? text.Substring(position + 1) : text.Substring(position + 1, end - position - 1);

            var elements = new List<Token>();
            elements.Add(quote == '\'' ? (Token)new SingleQuote("'") : new DoubleQuote("\""));

            for (int inner = 0; inner < value.Length;)
            {
                elements.Add(ReadToken(value, ref inner));
            }

            if (end >= 0)
            {
                elements.Add(quote == '\'' ? (Token)new SingleQuote("'") : new DoubleQuote("\""));
            }

            position = end < 0 ? text.Length : end + 1;

            return quote == '\'' ? (Token)new SingleQuotedString(value, elements) : new DoubleQuotedString(value, elements);
        }
    }
}

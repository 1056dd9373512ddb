using System;
using System.Collections.Generic;
using System.Linq;

using Common.Tokens;

namespace Common.Tokenization
{
    /// <summary>
    /// Rules that read one token at a position of a text: whitespace, /* comments */, quoted
    /// strings, words (joined by dashes or dots into one token when written without spaces) and
    /// single characters. A derived collection changes what a syntax class reads.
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

            position++;
            Func<Token> create;
            return _characters.TryGetValue(c, out create) ? create() : new Character(c.ToString());
        }

        protected static bool IsWordCharacter(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// A word, or words joined by one kind of separator, dash or dot, with a word after each.
        /// </summary>
        private Token ReadWords(string text, ref int position)
        {
            var elements = new List<Token> { ReadWord(text, ref position) };
            char joiner = '\0';

            while (position + 1 < text.Length
                && (text[position] == '-' || text[position] == '.')
                && (joiner == '\0' || text[position] == joiner)
                && IsWordCharacter(text[position + 1]))
            {
                joiner = text[position];
                elements.Add(joiner == '-' ? (Token)new DashSeparator() : new DotSeparator());
                position++;
                elements.Add(ReadWord(text, ref position));
            }

            if (elements.Count == 1)
            {
                return elements[0];
            }

            return joiner == '-' ? (Token)new DashedString(elements) : new DottedString(elements);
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

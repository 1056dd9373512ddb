using System.Collections.Generic;
using System.Text;

namespace Common
{
    /// <summary>
    /// Splits a command line into its words: whitespace separates them, double quotes keep a word
    /// with blanks together and are dropped. A null or blank line has no words.
    /// </summary>
    public class CommandTokenizer
    {
        public string[] Split(string line)
        {
            var tokens = new List<string>();
            var token = new StringBuilder();
            var quoted = false;
            var intoken = false;

            foreach (var c in line ?? string.Empty)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    intoken = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (intoken)
                        tokens.Add(token.ToString());
                    token.Clear();
                    intoken = false;
                }
                else
                {
                    token.Append(c);
                    intoken = true;
                }
            }

            if (intoken)
                tokens.Add(token.ToString());

            return tokens.ToArray();
        }
    }
}

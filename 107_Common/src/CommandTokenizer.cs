using System.Collections.Generic;
using System.Text;

namespace Common
{
    /// <summary>
    /// Splits a command line into words at white space; double quotes group a word that holds
    /// white space and are dropped.
    /// </summary>
    public class CommandTokenizer
    {
        public string[] Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, inword = false;

            foreach (var c in line ?? string.Empty)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    inword = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (inword)
                        words.Add(word.ToString());
                    word.Clear();
                    inword = false;
                }
                else
                {
                    word.Append(c);
                    inword = true;
                }
            }

            if (inword)
                words.Add(word.ToString());

            return words.ToArray();
        }
    }
}

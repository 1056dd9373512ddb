using System.Text;

namespace Common.Tokenization
{
    /// <summary>
    /// Builds text line by line; each line starts with four spaces per indentation level.
    /// </summary>
    public class TokenWriter
    {
        private readonly StringBuilder _text = new StringBuilder();
        private int _indent;
        private bool _linestart = true;

        public string Text
        {
            get { return _text.ToString(); }
        }

        public void Write(string text)
        {
            if (_linestart)
            {
                _text.Append(' ', 4 * _indent);
                _linestart = false;
            }

            _text.Append(text);
        }

        public void WriteSpace()
        {
            Write(" ");
        }

        public void WriteLine(string text = null)
        {
            if (text != null)
            {
                Write(text);
            }

            _text.AppendLine();
            _linestart = true;
        }

        public void Indent()
        {
            _indent++;
        }

        public void UnIndent()
        {
            if (_indent > 0)
            {
                _indent--;
            }
        }
    }
}

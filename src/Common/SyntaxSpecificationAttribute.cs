using System;

namespace Common
{
    /// <summary>
    /// Gives a class its syntax in the parser framework's definition language; the class is then
    /// selectable by the words of its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class SyntaxSpecificationAttribute : Attribute
    {
        public string Text { get; }

        public SyntaxSpecificationAttribute(string text = "")
        {
            Text = text;
        }
    }
}

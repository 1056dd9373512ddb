using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Names the decoration manager that embellishes the HTML rendering of the result.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HtmlDecoratorAttribute : Attribute
    {
        public string ManagerName { get; }

        public HtmlDecoratorAttribute(string managername)
        {
            ManagerName = managername;
        }
    }
}

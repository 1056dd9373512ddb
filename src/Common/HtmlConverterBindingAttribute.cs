using System;

namespace Common
{

    /// <summary>
    /// Converters an item via serializer by xsl-transform.
    /// </summary>
    /// This is forward reference attribute that keeps a converter type name.
    /// The actual conversion happens in a folder resolution step.
    /// <remarks>
    /// </remarks>
    /// <example>
    /// In order to link a converter that converts `typeof(DomainItem)` by directing it to `typeof(DomainConverter)`,
    /// add the following code to the `DomainItem` declaration explicitly or via ```partial class``.
    /// [HtmlConverterBiding(typeof(DomainConverter))]
    /// </example>
    [AttributeUsage(AttributeTargets.Class)]
    public class HtmlConverterBindingAttribute : Attribute
    {
        /// <summary>
        /// Converter type named.
        /// </summary>
        public string ConverterTypeName { get; private set; }

        /// <summary>
        /// Classic constructor.
        /// </summary>
        public HtmlConverterBindingAttribute () { }

        /// <summary>
        /// Constructor takes a name of a converter.
        /// </summary>
        /// <param name="typename">Type name: type.AssemblyQualifiedName</param>
        public HtmlConverterBindingAttribute ( string typename )
        {
            // Rejects null, empty and whitespace names so a binding always names a converter.
            if(string.IsNullOrWhiteSpace ( typename ))
                throw new ArgumentException ( "E2332-09: type-name argument required." ) ;
            ConverterTypeName = typename ;
        }

        /// <summary>
        /// Constructor takes a type of a converter.
        /// </summary>
        /// <param name="type">Type of the converted object.</param>
        public HtmlConverterBindingAttribute ( Type type )
        {
            // FullName carries no assembly, unlike the assembly-qualified name the string
            // constructor expects; a null type throws.
            ConverterTypeName = type.FullName;
        }
    }
}

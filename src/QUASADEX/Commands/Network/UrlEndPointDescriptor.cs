using QUASADEX.Attributes;
using Common; using Common.Logging; using System;

namespace QUASADEX.Commands.Network
{
    // The simplest persistent end point description - a URI on its own (no stereotype like an application/cube server or listener).

    [SyntaxSpecification(@"
        ExpressionSyntax . URL = $ .
    ")]
    [SerializationSyntax(SyntaxIdentifier.SerializeUrlEndPointDescriptor)]
    public class UrlEndPointDescriptor : SerializableNetworkEndPointDescriptor
    {
        #region - - -  Serialized fields - - -

        [SerializationSyntax(16L)]
        public object URL;

        #endregion

        public UrlEndPointDescriptor()
        {
        }

        public UrlEndPointDescriptor(string url)
        {
            URL = url;
        }

        /// <summary>
        /// A null URL gives "UrlEndPointDescriptor()" rather than throwing.
        /// </summary>
        public override string ToString() => GetType().Name + "(" + URL?.ToString() + ")";
    }
}

/*
 * Declares two contracts for publication records. IPublicationHtmlConverter renders publication
 * content as HTML or iframe content. Its WithParameters returns an IPublicationHtmlConverter, so
 * parameters can be fixed before rendering, and DynamicReferences is read-only.
 * IPublicationConverter maps arbitrary arguments to publication records, descriptors, content
 * specifiers, items, keys and identifier strings. It also derives keywords, a namespace handle and
 * a change set.
 */
using System.Collections.Generic;

using DORLERIA;
using DORLERIA.Changes;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;

using Common;

using Security;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IPublicationHtmlConverter
    {
        IEnumerable<string> DynamicReferences { get; }

        IPublicationHtmlConverter WithParameters(IPublicationHtmlParameters hpar);

        string ConvertToIFrameContent(IExecutionContext ec, IPublicationHtmlParameters e, object content = null);

        string ConvertToPublicationHTML(IExecutionContext ec, object content);
    }

    [Common.ObjectFactoryAttribute]
    public interface IPublicationConverter
    {
        /// <summary>
        /// actor defaults to null, so the principal may be omitted.
        /// </summary>
        IPublicationRecord ConvertToPublicationRecord(IExecutionContext ec, object argument, IPrincipalHandle actor = null);

        PublicationDescriptor ConvertToPublicationRecordDescriptor(IExecutionContext ec, object argument);

        BinaryContentSpecifier ConvertToContentSpecifier(IExecutionContext ec, object argument);

        object ConvertToPublicationItem(IExecutionContext ec, object argument);

        string ConvertPublicationIdentifierToString(object argument);
        
        KeywordCollection ExtractKeywords(IExecutionContext ec, IPublicationRecord pr);

        INamespaceHandle ConvertToNamespace(IExecutionContext ec, IPublicationRecord pr);
        
        /// <summary>
        /// Takes a typed NamespaceContentElement rather than an object argument.
        /// </summary>
        ChangeSet ConvertToChangeSet(IExecutionContext ec, NamespaceContentElement argument);

        PublicationKeyElement ExtractPublicationKey(IExecutionContext ec, object argument);

        string ToDebugString(object argument);
    }
}

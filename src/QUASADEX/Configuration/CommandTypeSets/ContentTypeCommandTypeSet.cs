/*
 * Names the content-type, transform, extract and escape command types, together with their
 * parameter and binding types, as one ITypeSet.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Storage.Locators;
using QUASADEX.Commands.Storage.Locators.Streams;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Deployment;

using QUASADEX.Commands.Content.Parameters;
using QUASADEX.Commands.Content;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class ContentTypeCommandTypeSet : ITypeSet
    {
        /// <summary>
        /// An iterator rather than a stored array: each enumeration yields these sixteen types
        /// again in the order written, with no caching and no removal of repeats. Because typeof
        /// binds at compile time, any name here that stops resolving through the imports above is a
        /// build error rather than a silently missing entry.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(XmlStylesheetBinding);
            yield return typeof(ContentCommand);
            yield return typeof(ContentTypeCommand);
            yield return typeof(ContentTypeTranslateCommand);
            yield return typeof(ContentTypeListCommand);
            yield return typeof(ContentTypeRegisterCommandBase);
            yield return typeof(ContentTypeRegisterCommand);
            yield return typeof(XmlContentTypeRegisterCommand);
            yield return typeof(ContentTypeQueryCommand);
            yield return typeof(ContentTransformCommand);
            yield return typeof(ExtractParameter);
            yield return typeof(ExtractRegularExpression);
            yield return typeof(ExtractXPathExpression);
            yield return typeof(XmlNamespaceBinding);
            yield return typeof(ExtractCommand);
            yield return typeof(EscapeCommand);
        }
    }
}

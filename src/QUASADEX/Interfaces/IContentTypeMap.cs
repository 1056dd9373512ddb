/*
 * Registry of content type handlers keyed in three ways: by XML namespace and local name, by file
 * extension, or by CLR type. Lookups return the matching handlers, and GetTable returns a
 * collection of all mappings.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Content;

namespace QUASADEX.Interfaces
{
    public interface IContentTypeMap
    {
        #region Definitions

        #endregion

        #region Members

        CommandDictionary
        ContentTypeDictionary { get; }

        /// <summary>
        /// An XML mapping needs both the namespace URI and the local name.
        /// </summary>
        void
        AddXmlMapping(
            string namespaceuri,
            string localname,
            object handler);

        void
        AddExtensionMapping(
            string extension,
            object handler);

        void
        AddContentTypeMapping(
            Type type,
            object handler);

        /// <summary>
        /// Takes a variable number of string keys and returns a sequence, so several handlers can
        /// match.
        /// </summary>
        IEnumerable<object>
        GetMappings(
            params string[] arguments);

        IEnumerable<object>
        GetMappings(
            Type type);

        ContentTypeHandlerMappingCollection
        GetTable();

        #endregion
    };
}

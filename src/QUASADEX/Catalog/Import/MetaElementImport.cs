/*
 * Holds a name and content pair, storing both exactly as given, including null.
 */
using QUASADEX.Converter;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import
{
    public class MetaElementImport
    {
        public readonly string Name;
        public readonly string Content;

        public MetaElementImport(string name, string content)
        {
            Name = name;
            Content = content;
        }
    }
}

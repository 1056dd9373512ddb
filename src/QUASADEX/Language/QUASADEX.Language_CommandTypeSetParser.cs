/*
 * Turns command type-set text into a CommandTypeSetDescriptor and back. The production cache is
 * built once per process and shared by every parse, and each ParseTypeSetDescriptor call gets a
 * fresh SyntaxParser rooted at the descriptor type. UnParse writes a header line with the quoted
 * key and the version, then a braced, indented block with one line per descriptor.
 */
using System;
using Common;
using Common.Tokenization;
using Common.ParserFramework;

namespace QUASADEX.Language
{
    public class CommandTypeSetParser
    {
        private static ProductionCache _cache;

        static CommandTypeSetParser()
        {
            _cache = new ProductionCache();
            _cache.LoadTypes(new QUASADEX.Language.TypeSets.CommandTypeSetDescriptorTypeSet().GetTypes(), false);
        }

        public QUASADEX.Language.TypeSets.CommandTypeSetDescriptor ParseTypeSetDescriptor(string text)
        {
            var parser = new SyntaxParser(_cache, typeof(QUASADEX.Language.TypeSets.CommandTypeSetDescriptor));

            return (QUASADEX.Language.TypeSets.CommandTypeSetDescriptor)parser.Parse(text);
        }

        public string UnParse(QUASADEX.Language.TypeSets.CommandTypeSetDescriptor desc)
        {
            var writer = new TokenWriter();

            writer.WriteLine("typeset " + desc.Key.Quote(QuoteFormat.General) + " " + desc.Version.ToString());

            writer.WriteLine("{");
            writer.Indent();

            foreach (var d in desc.Descriptors)
                writer.WriteLine(d.Number.ToString() + " " + d.Names.ToSeparatorList(" "));

            writer.UnIndent();
            writer.WriteLine("}");

            return writer.Text;
        }
    }
}

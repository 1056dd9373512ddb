using Common.Tokens;

using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;

namespace QUASADEX.Language
{
    /// <summary>
    /// The context object of a CFSL parse: the conversions that the command syntaxes call and no
    /// command class holds, for example "identifier-with-suffix . ID = Translate($) .".
    /// </summary>
    public class ParserContextObject : IParserContextObject
    {
        private object _cache;

        public void SetCache(object cache)
        {
            _cache = cache;
        }

        /// <summary>
        /// "@name" gives the variable name, "$name" or a bare name the asset name.
        /// </summary>
        public IAssetOrVariableIdentifier Translate(Token token)
        {
            string key = token.Value.TrimStart('$', '@');

            return token is Variable ? new VariableIdentifier(key) : (IAssetOrVariableIdentifier)new AssetIdentifier(key);
        }

        public string MakeString(string value) => value;

        public long MakeLong(long value) => value;
    }
}

/*
 * Carries the base URI given to a CFSL parser.
 */
namespace QUASADEX.Interfaces
{
    public class CFSLParserParameters
    {
        public string BaseURI;
    }
}

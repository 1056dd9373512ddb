/*
 * Attribute that carries the tokens by which the console finds an instruction type.
 */
namespace BRIVOTEC.Utilities
{
    using System;

    class AdapterCommandAttribute : Attribute
    {
        public string[] Tokens { get; }
        public AdapterCommandAttribute(params string[] tokens)
        {
            Tokens = tokens;
        }
    }
}

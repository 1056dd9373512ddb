namespace Serialization.BER
{
    /// <summary>
    /// The class bits of an X.690 identifier octet; callers name the same classes in several
    /// spellings.
    /// </summary>
    public enum TagClass
    {
        UNIVERSAL = 0,
        APPLICATION = 1,
        CONTEXT = 2,
        PRIVATE = 3,

        Universal = UNIVERSAL,
        Application = APPLICATION,
        Context = CONTEXT,
        ContextSpecific = CONTEXT,
        context_specific = CONTEXT,
    }
}

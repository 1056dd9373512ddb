namespace Serialization.BER
{
    /// <summary>
    /// The universal tags in use, and the context-specific tags 0 to 2 (CSnC constructed, CSnP
    /// primitive).
    /// </summary>
    public static class UniversalTags
    {
        public static readonly Tag BOOLEAN = new Tag(TagClass.UNIVERSAL, false, 1);
        public static readonly Tag INTEGER = new Tag(TagClass.UNIVERSAL, false, 2);
        public static readonly Tag BIT_STRING = new Tag(TagClass.UNIVERSAL, false, 3);
        public static readonly Tag OCTET_STRING = new Tag(TagClass.UNIVERSAL, false, 4);
        public static readonly Tag NULL = new Tag(TagClass.UNIVERSAL, false, 5);
        public static readonly Tag OBJECT_IDENTIFIER = new Tag(TagClass.UNIVERSAL, false, 6);
        public static readonly Tag ENUMERATED = new Tag(TagClass.UNIVERSAL, false, 10);
        public static readonly Tag UTF8String = new Tag(TagClass.UNIVERSAL, false, 12);
        public static readonly Tag SEQUENCE = new Tag(TagClass.UNIVERSAL, true, 16);
        public static readonly Tag SET_OF = new Tag(TagClass.UNIVERSAL, true, 17);
        public static readonly Tag IA5String = new Tag(TagClass.UNIVERSAL, false, 22);
        public static readonly Tag UTCTime = new Tag(TagClass.UNIVERSAL, false, 23);
        public static readonly Tag GeneralizedTime = new Tag(TagClass.UNIVERSAL, false, 24);
        public static readonly Tag BMPString = new Tag(TagClass.UNIVERSAL, false, 30);

        public static readonly Tag CS0C = new Tag(TagClass.CONTEXT, true, 0);
        public static readonly Tag CS1C = new Tag(TagClass.CONTEXT, true, 1);
        public static readonly Tag CS2C = new Tag(TagClass.CONTEXT, true, 2);
        public static readonly Tag CS0P = new Tag(TagClass.CONTEXT, false, 0);
        public static readonly Tag CS1P = new Tag(TagClass.CONTEXT, false, 1);
        public static readonly Tag CS2P = new Tag(TagClass.CONTEXT, false, 2);
    }
}

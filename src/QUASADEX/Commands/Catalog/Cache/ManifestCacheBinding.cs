using QUASADEX.Attributes;
using System;
namespace QUASADEX.Commands.Catalog.Cache
{
    ///<summary>Serialization syntax container to describe and query a particular manifest cache.</summary>
    [SerializationSyntax(SyntaxIdentifier.ManifestCacheBinding)]
    public class ManifestCacheBinding 
    {
        ///<summary>Specifies the anchor to which the manifest cache is bound.</summary>
        ///<remarks>
        ///  If specified as <see langword="null"/>, the anchor is not considered during lookup.
        ///  If specified as all zeroes, then the cache is considered universal in that is not specific to any particular '
        ///  anchor.  Any manifest corresponding to the specified key can be returned regardless of the anchor, and inserted 
        ///  manifests are not anchored.
        ///</remarks>
        [SerializationSyntax(1)]
        public byte[] Anchor;
        ///<summary> Specifies the content key by which cache access is indexed. </summary>
        [SerializationSyntax(2)]  
        public byte[] ContentKey;
        ///<summary>Specifies the time of capture.</summary>
        ///<remarks>This property is meaningful only when constructing a manifest cache binding.</remarks>
        [SerializationSyntax(3)]
        public DateTime CaptureTime;
        ///<summary>Specifies the expiration time.</summary>
        ///<remarks>
        ///  On write, specifies the expiration time of the created cache entry. 
        ///  On read, it is the expiration time of the actually obtained entry.
        ///  When writing, the value <see cref="DateTime.MinValue"/> means no explicit expiration.  Do not specify 
        ///  <see langword="null"/>.
        ///  When reading, <see cref="DateTime.MinValue"/> is returned for entries where there is no explicit expiry.  In
        ///  all other cases, the expiry is the specified date and time interpreted as UTC.
        ///</remarks>
        [SerializationSyntax(4)]
        public DateTime ExpirationTime;
        ///<summary>Specifies the failover time.</summary>
        ///<remarks>
        ///  On write, specifies the failover time of the create cache entry.  When writing, the value <see
        ///  cref="DateTime.MinValue"/> means no explicit failover.  Do not specify <see langword="null"/>.
        ///  When reading, <see cref="DateTime.MinValue"/> is returned for entries where there is no explicit faiover time.  In
        ///  all other cases, the failover time is the specified date and time interpreted as UTC.
        ///</remarks>
        [SerializationSyntax(5)]
        public DateTime FailoverTime;
        ///<summary>Specifies the publication  time.</summary>
        ///<remarks>
        ///  On write, specifies the publication time of the create cache entry.  When writing, the value <see
        ///  cref="DateTime.MinValue"/> means the current time should be used.  Do not specify <see langword="null"/>.
        ///  When reading, this value is set to invalid and should be ignored by consumers.  
        ///</remarks>
        [SerializationSyntax(6)]
        public DateTime PublicationTime;
    };

}

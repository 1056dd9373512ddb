/*
 * Describes a collection protection key by its identifier, the algorithm it protects with, and
 * when it was published.
 */
using System;
using Security.P4536;
using Security.P4536.Data;
using Security.Context;

namespace DORLERIA.Security
{
    public interface ICollectionProtectionKey
    {
        string KeyIdentifier {get;}

        string ProtectionAlgorithm {get;}

        DateTime  PublicationTime {get;}
    }
}

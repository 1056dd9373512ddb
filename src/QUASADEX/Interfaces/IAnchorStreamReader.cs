/*
 * Validates anchor stream content against a provider and key and returns an AnchorStreamStatus;
 * FeignIfNotPresent is settable, and Content exposes a Stream.
 */
using System.IO;
using QUASADEX.Attributes;
using Common;
using Cube.Interface;

namespace QUASADEX.Interfaces
{

public enum AnchorStreamStatus
{
    Unspecified = 0,
    NotPresent  = 1,
    ContentPresent = 2,
    Feignd = 3
}

[ObjectFactory]
public interface IAnchorStreamReader
{
    Stream Content { get; }
    bool FeignIfNotPresent { get; set; }

    AnchorStreamStatus Validate(IProvider provider, byte[] key);
}
}

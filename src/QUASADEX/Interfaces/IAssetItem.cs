using System;
using QUASADEX.Attributes;

namespace QUASADEX.Interfaces
{

/// <summary>
/// An asset is known by its Kind together with its Sequence.
/// </summary>
public interface IAssetItem : IDisposable
{
    // Goal ID for the stored item
    StereoType Kind { get; }

    // Sequence ID for the storage item
    int Sequence { get; }

    // Contained object
    object Value { get; }
}

}

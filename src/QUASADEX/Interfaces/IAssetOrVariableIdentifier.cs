/*
 * Identifiers made of a key and a suffix; asset identifiers add a StereoType kind.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Interfaces
{
public interface IAssetOrVariableIdentifier
{
    string Key { get; }

    string Suffix { get; }
}

public interface IAssetIdentifier : IAssetOrVariableIdentifier
{
    // Identifier kind
    StereoType Kind { get; }
}

}

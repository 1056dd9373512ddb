namespace QUASADEX.Interfaces
{

/// <summary>
/// A publication derived from another one, which is exposed as Original.
/// </summary>
public interface ICatalogImportDerivedPublication : ICatalogImportPublication
{
    // Original publication for the ICatalogImportPackage instance.
    ICatalogImportPublication Original { get; }
}
}

/*
 * Carries the values for an attachment update: P, anchor and content key bytes, score, and
 * qualifier.
 */
namespace QUASADEX.Catalog.Import.Abstract
{
    using Commands.Catalog;
    using Interfaces;

    public interface IAttachmentUpdateParameters
    {
        ICatalogImportPublication P { get; }
        byte[] Anchor { get; }
        byte[] ContentKey { get; }
        long Score { get; }
        IQualifier Qualifier { get; }
    }
}

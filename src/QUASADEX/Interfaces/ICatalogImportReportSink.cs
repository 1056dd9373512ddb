/*
 * Two parameterless report calls, one for content and one for attachment.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Interfaces
{

public interface ICatalogImportReportSink
{
    void ReportContent();
    void ReportAttach();
}
}

/*
 * Declares content types as classes derived from ContentType that add no members beyond a
 * parameterless constructor, whether declared or implicit. Their MIME type, file extensions and
 * serialization syntax appear only as attributes. DockerContentType and MsOfficeContentType are
 * abstract with protected constructors, so they are only ever constructed as part of a subclass.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{

/// <summary>
/// One of two types here that also carry a SerializationSyntax; the other is
/// KeywordIndexContentType.
/// </summary>
[MimeType("x-quasadex/2151-sur-consensus")]
[SerializationSyntax(SyntaxIdentifier.CubeConsensusReport)]
public class CubeSurConsensusReportContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // CubeSurConsensusReportContentType:
    // -----------------------------
    // This is the default constructor.
    //
    //

    public CubeSurConsensusReportContentType()
    {
    }
}


/// <summary>
/// The number inside each x-quasadex MIME string belongs to the type name, so two content types
/// must never share one.
/// </summary>
[MimeType("x-quasadex/2152-sur-cube-statistics")]
public class CubeSurStatisticsContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // CubeSurStatisticsContentType:
    // -----------------------------
    // This the default constructor for this class.
    //
    //

    public CubeSurStatisticsContentType()
    {
    }
}


/// <summary>
/// Declares a MimeType alone, with no SerializationSyntax or FileExtension, as do the performance
/// report and accounting message types below.
/// </summary>
[MimeType("x-quasadex/2182-contingentnetworkdata")]
public class CubeContingentNetworkDataContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // CubeContingentNetworkDataContentType:
    // -------------------------------------
    // Default constructor.
    //

    public CubeContingentNetworkDataContentType()
    {
    }
}


[MimeType("x-quasadex/2785-performancedata")]
public class CubePerformanceReportContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // CubePerformanceReportContentType:
    // -------------------------------
    // Default constructor.
    //

    public CubePerformanceReportContentType()
    {
    }
}


[MimeType("x-quasadex/2200-accountingmessage")]
public class AccountingMessageContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // AccountingMessageContentType:
    // -------------------------
    // Default constructor for AccountingMessageContentType.
    //

    public AccountingMessageContentType()

    {
    }

}


/// <summary>
/// Lists ContentType first and PublicationContentType second; a C# class has only one base class,
/// so PublicationContentType is an interface and instances can be passed wherever it is expected.
/// </summary>
[MimeType("x-quasadex/3392-keywordindex")]
[SerializationSyntax(SyntaxIdentifier.KeywordIndex)]
public class KeywordIndexContentType : ContentType,    PublicationContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // KeywordIndexContentType:
    // -----------------------------
    // This is the default constructor.
    //
    //

    public KeywordIndexContentType()
    {
    }
}


/// <summary>
/// Declares no constructor, so C# supplies a public parameterless one; text/csv and .csv sit on a
/// TextContentType subclass rather than directly on ContentType.
/// </summary>
[MimeType("text/csv")]
[FileExtension(".csv")]
public class CsvContentType : TextContentType
{
}


/// <summary>
/// Abstract blocks direct creation, and the protected constructor runs only from subclasses; it
/// declares no MIME type or extension of its own.
/// </summary>
public abstract class DockerContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // DockerContentType:
    // ------------------
    // Default constructor.
    //

    protected DockerContentType()
    {
    }
}


/// <summary>
/// Concrete, with a public constructor and no MimeType or FileExtension attribute.
/// </summary>
public class DockerImageContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // DockerImageContentType:
    // -----------------------
    // Default constructor.
    //

    public DockerImageContentType()
    {
    }
}


/// <summary>
/// Abstract base of the Word, Excel and PowerPoint types; like DockerContentType, it is created
/// only through a subclass.
/// </summary>
public abstract class MsOfficeContentType : ContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // MsOfficeContentType:
    // --------------------
    // Default constructor.
    //

    protected MsOfficeContentType()
    {
    }
}

/// <summary>
/// FileExtension is applied twice, for .doc and .docx, and no MimeType is set.
/// </summary>
[FileExtension(".doc")]
[FileExtension(".docx")]
public class MsWordContentType : MsOfficeContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // MsWordContentType:
    // ------------------
    // Default constructor.
    //

    public MsWordContentType()
    {
    }
}

/// <summary>
/// Same pattern as Word: .xls and .xlsx, with no MimeType.
/// </summary>
[FileExtension(".xls")]
[FileExtension(".xlsx")]
public class MsExcelContentType : MsOfficeContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // MsExcelContentType:
    // -------------------
    // Default constructor.
    //

    public MsExcelContentType()
    {
    }
}

/// <summary>
/// Unlike Word and Excel, it also sets a MimeType, the Office Open XML presentation type, listed
/// with both .ppt and .pptx.
/// </summary>
[FileExtension(".ppt")]
[FileExtension(".pptx")]
[MimeType("application/vnd.openxmlformats-officedocument.presentationml.presentation")]
public class MsPowerPointContentType : MsOfficeContentType
{
    //////////////////////////////////////////////////////////////////////////////////////////////
    //
    // MsPowerPointContentType:
    // ------------------------
    // Default constructor.
    //

    public MsPowerPointContentType()
    {
    }
}

}

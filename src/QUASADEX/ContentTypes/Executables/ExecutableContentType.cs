using QUASADEX.Attributes;
using Common;

namespace QUASADEX.ContentTypes.Executables
{
    /// <summary>
    /// Abstract, so ContentTypeSet.Add(Type) cannot create it through Activator; it serves only as
    /// a base for membership checks.
    /// </summary>
    public abstract class ExecutableContentType : ContentType
    {

    }

    /// <summary>
    /// Both the program and the command script kinds derive from this, so a set holding it also
    /// matches those two.
    /// </summary>
    [SyntaxSpecification]
    public class UserExecutableContentType:ExecutableContentType
    {}

    [FileExtension(".exe")]
    public class ProgramExecutableContentType:UserExecutableContentType
    {

    }

    //    .bat    Windows Command file
    //    .cmd    Microsoft Windows NT command script or OS/2 1.2+ REXX file
    [FileExtension(".bat")]
    [FileExtension(".cmd")]
    public class WindowsCommandShellScriptContentType : UserExecutableContentType
    {

    }

    /// <summary>
    /// An executable file with an exportable interface.
    /// </summary>
    [FileExtension(".dll")]
    public class LibraryExecutableContentType:ExecutableContentType
    {}

    /// <summary>
    /// Derives from ExecutableContentType directly rather than from the user executable kind, so
    /// sets of user executables never match it.
    /// </summary>
    [FileExtension(".pdb")]
    public class ProgramDatabaseContentType:ExecutableContentType
    {}
}

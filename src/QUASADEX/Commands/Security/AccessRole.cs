using QUASADEX.Attributes;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Abstract access level
    /// </summary>
    [HtmlConverter("AccessControlToHtmlConverter")]
    public abstract class AccessRole
    {
    }
    
    
    /// <summary>
    /// Minimal access
    /// </summary>
    public class MinimalAccess : AccessRole
    {

    }


    /// <summary>
    /// Read access
    /// </summary>
    [SyntaxSpecification()]
    public class ReadAccess : MinimalAccess
    {

    }


    /// <summary>
    /// Write access
    /// </summary>
    [SyntaxSpecification()]
    public class WriteAccess : ReadAccess
    {

    }


    /// <summary>
    /// Owner access
    /// </summary>
    [SyntaxSpecification()]
    [SerializationSyntax(SyntaxIdentifier.OwnerAccess)]
    public class OwnerAccess : WriteAccess
    {
    }


    /// <summary>
    /// Supervisor access role
    /// </summary>
    [SyntaxSpecification()]
    [SerializationSyntax(SyntaxIdentifier.SupervisorAccess)]
    public class SupervisorAccess : AccessRole
    {
    }


    /// <summary>
    /// Connection access role
    /// </summary>
    [SyntaxSpecification()]
    [SerializationSyntax(SyntaxIdentifier.ConnectAccess)]
    public class ConnectAccess : AccessRole
    {
    }


    /// <summary>
    /// All access role
    /// </summary>
    [SyntaxSpecification()]
    [SerializationSyntax(SyntaxIdentifier.AllAccess)]
    public class AllAccess : AccessRole
    {
    }

}

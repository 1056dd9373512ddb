/*
 * Declares the install command family as plain data holders whose SyntaxSpecification grammars
 * fill their fields during parsing. The component command gathers comma-separated runtime type
 * references through AddTypeRef, the platform command builds its identifier with MakeString, and
 * the list command stores a selector.
 */
using System;
using System.Collections.Generic;
using Common;

using QUASADEX.Attributes;
using QUASADEX.Commands.Security;
using Language = QUASADEX.Language;

namespace QUASADEX.Commands.Install
{
    public abstract class InstallCommand : QUASADEX.Commands.ICommandBase
    {
    }

    [SyntaxSpecification
    (@"
        Ref = RuntimeTypeReference . AddTypeRef($) . ;

        Ref { ',' Ref }
    ")]
    public class InstallComponentCommand : InstallCommand
    {
        /// <summary>
        /// Appends like AddTypeRef but returns this, so calls can be chained; the grammar calls
        /// AddTypeRef instead.
        /// </summary>
        public InstallComponentCommand WithTypeRef(object argument)
        {
            this.TypeRefs.Add(argument);
            return this;
        }

        public InstallComponentCommand() { }

        public InstallComponentCommand(Type type)
        {
            // Seeds the list with one type, the same state as parsing a single reference.
            this.AddTypeRef(type); }

        /// <summary>
        /// Initialized at declaration, so the list exists before either constructor body runs.
        /// </summary>
        public List<object> TypeRefs = new List<object>();

        void AddTypeRef(object argument)
        {
            this.TypeRefs.Add(argument);
        }
    }

    [SyntaxSpecification(@"
        { 
            general-string . Identifier = MakeString($) . 
        }
    ")]
    [SerializationSyntax(SyntaxIdentifier.InstallPlatformCommand)]
    public class InstallPlatformCommand : InstallCommand
    {
        [SerializationSyntax(1)]
        public object Identifier;
    }

    /// <summary>
    /// The bracketed choice is optional, leaving Selector null when nothing follows. The keywords
    /// store longs (TYPES 1, SERIAL 2, COMMANDS 3, ASSEMBLIES 4), while ID stores the parsed string
    /// unchanged, so readers must handle both a long and a string.
    /// </summary>
    [SyntaxSpecification(@"
        [
            TYPES . Selector = MakeLong(1) .
        |
            SERIAL . Selector = MakeLong(2) .
        |
            ID general-string . Selector = $ .
        |
            COMMANDS . Selector = MakeLong(3) .
        |
            ASSEMBLIES . Selector = MakeLong(4) .
        ]
    ")]
    [SerializationSyntax(SyntaxIdentifier.InstallListCommand)]
    [PermissionRequirement(typeof(MinimalAccess))]
    public class InstallListCommand : InstallCommand, QUASADEX.Commands.ICommandWithResult
    {
        [SerializationSyntax(1)]
        public object Selector;

        /// <summary>
        /// Not assigned by the grammar, so a parsed command keeps false.
        /// </summary>
        [SerializationSyntax(2)]
        public bool SystemOrdering;
    }

    [SyntaxSpecification("general-string . AssemblyName = $ .")]
    public class InstallAssemblyCommand : InstallCommand
    {
        public string AssemblyName;
    }

    [SyntaxSpecification(@"
        (
            PackageReference . Package = $ .
        |
            ICommandWithPackageResult . Package = $ .
        )
    ")]
    public class InstallProgramCommand : InstallCommand
    {
        /// <summary>
        /// Holds either a package reference or a command whose result yields a package.
        /// </summary>
        public object Package;
    }

    public class InstallConfigureCommand : InstallCommand
    {
        public object ProgramVersion;
        public object PrimaryAssembly;
    }
}

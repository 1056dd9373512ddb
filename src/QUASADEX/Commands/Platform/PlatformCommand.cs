/*
 * Declares platform command types as data holders: each SyntaxSpecification grammar names the
 * fields that a parse assigns, and marker interfaces such as ICommandWithResult tag what a command
 * yields. Apart from GetRecords, the types here only hold data, which the parse fills and command
 * execution reads. Directory commands take a PlatformDirectorySpecifier, and its subclass tree
 * picks a directory by type alone, since no specifier has fields. PlatformDirectoryInfoCollection
 * exposes specifier and path pairs as records through GetRecords.
 */
using Common;
using System.Collections.Generic;
using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using QUASADEX.Language.Syntax;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Platform
{
    /// <summary>
    /// Base for infrastructure commands; unlike PlatformCommand, it implements ICommandBase itself.
    /// </summary>
    public abstract class InfrastructureCommand : ICommandBase {}

    /// <summary>
    /// Each COLLECT clause sets Collect; with none, the field keeps its default of false.
    /// </summary>
    [SyntaxSpecification(@"
        {
            COLLECT . Collect = 1 .
        }
    ")]
    public class MemoryInfoCommand : Commands.Logging.DiagnosticCommand
    {
        public bool Collect;
    }

    public abstract class OperatingSystemIdentifier
    {
    }

    /// <summary>
    /// Both clauses are optional, so a bare command leaves Specifier and NoWait null. NO WAIT
    /// stores whatever MakeLong(1) yields in the object-typed NoWait. ICommandBase is listed here
    /// because PlatformCommand does not implement it.
    /// </summary>
    [SyntaxSpecification(@"
        [
            PlatformServiceSpecifier . Specifier = $ .
        ]
        [
            NO WAIT . NoWait = MakeLong(1) .
        ]
    ")]
    public class PlatformCatalogGetCommand : PlatformCommand, ICommandBase
    {
        public object Specifier;
        public object NoWait;
    }

    /// <summary>
    /// Specifier is required, followed by exactly one value form: a suffixed identifier passed
    /// through Translate, a number passed through MakeLong, or a nested command's storage result
    /// after FROM, stored as parsed.
    /// </summary>
    [SyntaxSpecification(@"
        PlatformServiceSpecifier . Specifier = $ .
        (
            identifier-with-suffix . Value = Translate($) .
        |
            number . Value = MakeLong($) .
        |
            FROM ICommandWithStorageResult . Value = $ .
        )
    ")]
    public class PlatformCatalogSetCommand : PlatformCommand, ICommandBase
    {
        public object Specifier;
        public object Value;
    }

    /// <summary>
    /// Marker base with no members. It does not implement ICommandBase, so subclasses that must act
    /// as commands add that interface themselves, as several below do.
    /// </summary>
    public abstract class PlatformCommand {}

    /// <summary>
    /// Argument is required and KindRequested is optional. Both go through MakeString, and
    /// KindRequested stays null when the second string is omitted.
    /// </summary>
    [SyntaxSpecification(@"
        general-string . Argument = MakeString($) .
        [
            general-string . KindRequested = MakeString($) .
        ]
    ")]
    public class PlatformConfigurationInquiryCommand : PlatformCommand
    {
        public object Argument;
        public object KindRequested;
    }

    /// <summary>
    /// The grammar sets only Identifier; IsOptional is not assigned by the parse and stays false
    /// unless code sets it.
    /// </summary>
    [SyntaxSpecification(@"
        LabelSyntax . Identifier = $ .
    ")]
    public class PlatformConfigurationParameterGetCommand : PlatformCommand, ICommandWithResult
    {
        public object Identifier;
        public bool IsOptional;
    }

    /// <summary>
    /// The specification is empty, so the command takes no arguments and Store is not set by the
    /// parse.
    /// </summary>
    [SyntaxSpecification()]
    public class PlatformConfigurationReadCommand : PlatformCommand, ICommandBase, ICommandWithResult
    {
        public object Store;
    }

    /// <summary>
    /// The repeated group lets TO REGISTRY, TO MACHINE and a name/value dictionary appear in any
    /// order. Each match assigns its field, so a later TO or dictionary replaces an earlier one.
    /// </summary>
    [SyntaxSpecification(@"
        {
            TO 
            (
                REGISTRY . Store = MakeString($) .
            |
                MACHINE . Store = MakeString($) .
            )
        |
            NameValueDictionarySyntax . Arguments = $ .
        }
    ")]
    public class  PlatformConfigurationWriteCommand : PlatformCommand, ICommandBase
    {
        public NameValueDictionarySyntax Arguments;
        public object Store;
    }

    /// <summary>
    /// Has no SyntaxSpecification, so this command is built only in code, with a
    /// DefaultStorageLocator as its argument.
    /// </summary>
    public class PlatformDeploymentStorageGetCommand : PlatformCommand
    {
        public Commands.Storage.DefaultStorageLocator Argument;
    }

    /// <summary>
    /// Tagged with ICommandWithNamespaceResult and ICommandWithResult, so it can fill grammar slots
    /// that accept those interfaces, such as the ones in ViewCommand.
    /// </summary>
    [SyntaxSpecification(@"
        PlatformDirectorySpecifier . Specifier = $ .
    ")]
    public class PlatformDirectoryGetCommand : PlatformCommand, ICommandBase, ICommandWithNamespaceResult, ICommandWithResult
    {
        public PlatformDirectorySpecifier Specifier;
    }

    /// <summary>
    /// Has no grammar; SetRoot, Specifier and LocalPath are filled in code.
    /// </summary>
    public class PlatformDirectorySetCommand : PlatformCommand
    {
        public bool SetRoot;
        public PlatformDirectorySpecifier Specifier;
        public string LocalPath;
    }

    /// <summary>
    /// Directory specifiers carry no data: the subclass type alone names the directory, so code
    /// tells them apart by type. Only the subclasses marked [SyntaxSpecification] have syntax of
    /// their own.
    /// </summary>
    public abstract class PlatformDirectorySpecifier : Specifier {}

    //
    // Abstracts
    //

    public abstract class SecurityDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    //
    // Concretes
    //


    public abstract class WindowsDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    /// <summary>
    /// Both Windows specifiers share WindowsDirectorySpecifier, so a test for that base matches
    /// both local and roaming application data.
    /// </summary>
    [SyntaxSpecification]
    public class LocalApplicationDataDirectorySpecifier : WindowsDirectorySpecifier
    {
    }

    [SyntaxSpecification]
    public class RoamingApplicationDataDirectorySpecifier : WindowsDirectorySpecifier
    {
    }

    /// <summary>
    /// The TestResult, PackageProjection and ProgramLink specifiers derive from this class, so a
    /// type test for ApplicationDirectorySpecifier also matches them.
    /// </summary>
    [SyntaxSpecification]
    public class ApplicationDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    /// <summary>
    /// Derives directly from PlatformDirectorySpecifier rather than SecurityDirectorySpecifier, so
    /// a test for the security base does not match it.
    /// </summary>
    public class RootSecurityDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    /// <summary>
    /// The User, Device, LocalSecurity, ModifiedStream and ReadonlyCache specifiers share
    /// SecurityDirectorySpecifier.
    /// </summary>
    [SyntaxSpecification]
    public class UserSecurityDirectorySpecifier : SecurityDirectorySpecifier
    {
    }

    public class DeviceSecurityDirectorySpecifier : SecurityDirectorySpecifier
    {
    }

    public class LocalPackageDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    public class LocalGitRepositoryDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    public class CubeDefaultMediaDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    public class LocalTemporaryDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    public class LocalSecurityDirectorySpecifier : SecurityDirectorySpecifier
    {
    }

    public class ModifiedStreamDirectorySpecifier : SecurityDirectorySpecifier
    {
    }

    public class ReadonlyCacheDirectorySpecifier : SecurityDirectorySpecifier
    {
    }

    public class TestResultDirectorySpecifier : ApplicationDirectorySpecifier
    {
    }

    public class PackageProjectionDirectorySpecifier : ApplicationDirectorySpecifier
    {
    }

    public class ProgramLinkDirectorySpecifier : ApplicationDirectorySpecifier
    {
    }

    public class UserInstallationDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    /// <summary>
    /// Named without the Specifier suffix but still a PlatformDirectorySpecifier, as are the
    /// directory classes that follow through StagingAreaDirectory.
    /// </summary>
    [SyntaxSpecification]
    public class CommonInstallationDirectory : PlatformDirectorySpecifier
    {
    }

    public class ServiceInstallationDirectory : PlatformDirectorySpecifier
    {
    }

    public class PlatformDesktopDirectory : PlatformDirectorySpecifier
    {
    }

    public class PlatformStartMenuDirectory : PlatformDirectorySpecifier
    {
    }

    public class PlatformDocumentsDirectory : PlatformDirectorySpecifier
    {
    }

    public class ManifestCacheDirectory : PlatformDirectorySpecifier
    {
    }

    public class ContentCacheDirectory : PlatformDirectorySpecifier
    {
    }

    public class NetworkConfigurationDirectory : PlatformDirectorySpecifier
    {
    }

    public class StagingAreaDirectory : PlatformDirectorySpecifier
    {
    }

    [SyntaxSpecification]
    public class ProjectDirectorySpecifier : PlatformDirectorySpecifier
    {
    }

    /// <summary>
    /// Takes no arguments.
    /// </summary>
    [SyntaxSpecification]
    public class PlatformDirectoryStatusCommand : PlatformCommand, ICommandBase
    {
    }

    /// <summary>
    /// Pairs a directory specifier with a path string, one record per directory.
    /// </summary>
    public class PlatformDirectoryInfo
    {
        public PlatformDirectorySpecifier Specifier;
        public string Path;
    }

    public class PlatformDirectoryInfoCollection : RecordSource<PlatformDirectoryInfo>
    {
        public PlatformDirectoryInfo[] Infos;

        /// <summary>
        /// Returns the Infos array itself, not a copy, so later changes show through; if Infos was
        /// never set, the result is null.
        /// </summary>
        public override IEnumerable<object> GetRecords()
        {
            return this.Infos;
        }
    }

    /// <summary>
    /// Clauses repeat in any order: a ConceptualStorageLocator sets Purpose, AS sets Actor and ON
    /// sets Domain. Any that are not given stay null, and the parse never sets WithNoStorage.
    /// </summary>
    [SyntaxSpecification(@"
        {
            ConceptualStorageLocator . Purpose = $ .
        |
            AS IdentitySpecifier . Actor = $ .
        |
            ON LabelSyntax . Domain = $ .
        }
    ")]
    public class PlatformDomainGetCommand : PlatformCommand, ICommandWithResult
    {
        public object Actor,
                      Purpose,
                      Domain;

        public bool WithNoStorage;
    }

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly, and it derives from no command
    /// base.
    /// </summary>
    class PlatformEnvironmentPathCommand
    {
    }

    public class PlatformExtensionManagerGetCommand : PlatformCommand, ICommandWithResult
    {
    }

    public class PlatformGetTemporaryDirectoryManagerCommand : PlatformCommand
    {
    }

    /// <summary>
    /// Derives from no command base and has no grammar; WantString is set in code.
    /// </summary>
    public class PlatformHelpPublicationGetCommand
    {
        public bool WantString;
    }

    public class PlatformHomeGetCommand : PlatformCommand
    {
    }

    public class PlatformHomeSetCommand : PlatformCommand
    {
        public object Domain;
    }

    /// <summary>
    /// Has no grammar attached; Selectors is set in code.
    /// </summary>
    public class PlatformIdentityLocatorSelectCommand : PlatformCommand
    {
        public IdentitySelector[] Selectors;
    }

    public class PlatformManagerGetCommand : PlatformCommand
    {
    }
}

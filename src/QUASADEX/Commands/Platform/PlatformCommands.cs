/*
 * Platform command data types, most parsed by the grammar in their SyntaxSpecification attribute
 * and some built only in code. Grammar actions either assign a field directly or call a helper
 * such as WithAction or AddArgument to collect repeated items. Several fields are typed object
 * because one field can take different parsed forms, as with PlatformVolumeOpenCommand's Location.
 * Commands with no grammar text or no fields act as pure markers.
 */
using QUASADEX.Commands.Platform.Services;
using QUASADEX.Commands.Platform.Parameters;
using System.Collections.Generic;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Platform.Specifiers;
using QUASADEX.Commands.Platform.OperatingSystems;
using QUASADEX.Commands.Platform.Conditions;
using QUASADEX.Commands.Platform.Results;
using Common;
using QUASADEX.Commands.Parser;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Participant;
using System;

namespace QUASADEX.Commands.Platform
{
    /// <summary>
    /// DriveSpecifier stays null unless a TO clause is parsed.
    /// </summary>
    [SyntaxSpecification(@"
        NamespacePathSpecifier . Source = $ .
        {
            TO ExpressionSyntax . DriveSpecifier = $ .
        }
    ")]
    public class PlatformNamespaceMapCommand : PlatformCommand
    {
        public object Source;
        public object DriveSpecifier;
    }

    public class PlatformNamespaceOpenCommand : PlatformCommand
    {
        public string Location;

        public PlatformNamespaceOpenCommand()
        {
        }

        /// <summary>
        /// Stores the URI as its string form, so Location never holds a Uri object.
        /// </summary>
        public PlatformNamespaceOpenCommand(Uri uri)
        {
            this.Location = uri.ToString();
        }
    }

    public class PlatformPackageSelectCommand : PlatformCommand
    {
        public StereoType Purpose;

        public PlatformPackageSelectCommand()
        {
        }

        public PlatformPackageSelectCommand(StereoTypes.ApplicationPrototype prototype)
        {
            this.Purpose = prototype;
        }
    }

    public class PlatformPackageSetCommand : PlatformCommand
    {
        public StereoType Purpose;
        public object Package;
        public int Priority;
    }

    /// <summary>
    /// Password stays null unless the PASSWORD clause is parsed; MakeString converts its token.
    /// </summary>
    [SyntaxSpecification(@"
        NamespacePathSpecifier . Source = $ .
        {
            PASSWORD general-string . Password = MakeString($) .
        }
    ")]
    public class PlatformPfxInstallCommand : PlatformCommand, Interfaces.ICommandWithCertificateResult
    {
        public object Source;
        public object Password;     
    }

    public class PlatformProfileEstablishCommand
    {
    }

    public class PlatformProfileListCommand : PlatformCommand
    {
    }

    [SyntaxSpecification(@"
        LabelSyntax . Name = $ .
    ")]
    public class PlatformPropertyReadCommand : PlatformCommand, ICommandWithResult
    {
        public object Name;
    }

    /// <summary>
    /// After the first label sets Argument, each further bare label goes through WithAction, while
    /// FORMAT sets Format.
    /// </summary>
    [SyntaxSpecification(@"
        LabelSyntax . Argument = $ .
        {
            LabelSyntax . WithAction($) .
        |
            FORMAT LabelSyntax . Format = $ .
        }
    ")]
    public class PlatformRequisiteAcquireCommand : PlatformCommand, ICommandWithResult
    {
        public object Argument;
        public List<object> Actions;
        public object Format;

        #region - - - - - - Initialization - - - - - -

        public PlatformRequisiteAcquireCommand WithAction(object action)
        {
            // Actions is null until the first action; each call appends and returns this.
            Actions = Actions ?? new List<object>();

            Actions.Add(action);

            return this;
        }

        #endregion
    }
    
    [SyntaxSpecification]
    public class PlatformRequisiteListCommand : PlatformCommand, ICommandWithResult
    {
    }

    [SyntaxSpecification(@"
        LabelSyntax . Identifier = $ .
        {
            PlatformServiceChecker . Enabler = $ .
        }
    ")]
    public class PlatformRequisiteRegisterCommand : PlatformCommand, ICommandWithResult
    {
        public object Identifier;
        public object Enabler;
    }

    /// <summary>
    /// Requisite is a named rule reused across the comma list, so every listed label reaches
    /// AddArgument in order; TIMEOUT sets Timeout and TRIGGER takes a command sequence between
    /// braces.
    /// </summary>
    [SyntaxSpecification(@"
        Requisite = LabelSyntax . AddArgument($) . ;

        Requisite { ',' Requisite }
        {
            TIMEOUT LabelSyntax . Timeout = $ .
        |
            TRIGGER '{' CommandSequence . Trigger = $ . '}'
        }
    ")]
    public class PlatformRequisiteWaitCommand : PlatformCommand, ICommandWithResult
    {
        /// <summary>
        /// Public, so it can be called from outside the class as well as by the grammar.
        /// </summary>
        public void AddArgument(object argument) => Arguments.Add(argument);

        public List<object> Arguments = new List<object>();

        public object Timeout;
        public object Trigger;
    }

    [SyntaxSpecification(@"
        LabelSyntax . KeyIdentifier = $ .
    ")]
    public class PlatformSecurityKeyQualifyCommand : PlatformCommand, ICommandWithResult
    {
        public object KeyIdentifier;
    }

    /// <summary>
    /// Abstract base for the checker types that the register command's grammar parses into Enabler.
    /// </summary>
    public abstract class PlatformServiceChecker
    {
    }

    // Shortcut action types

    public class PlatformShortcutDescriptor
    {
        public NamespacePathSpecifier Location;
        public string Description;
        public object TargetLocation;
        public object WorkingDirectory;
        public string Arguments;
    }

    /// <summary>
    /// Add and Remove start empty and are typed object, so their item type is not enforced here.
    /// </summary>
    public class PlatformShortcutCommand
    {
        public List<object> Add = new List<object>();
        public List<object> Remove = new List<object>();
    }

    [SyntaxSpecification]
    public class PlatformSystemStatusCommand : PlatformCommand
    {
    }

    public class PlatformTrustInstallCommand : PlatformCommand
    {
        public int Level;    
        public object Argument; 
    }

    [SyntaxSpecification]
    public class PlatformVolumeListCommand : PlatformCommand, ICommandWithResult
    {
    }

    /// <summary>
    /// Each alternative sets Location to a different form: a string from a quoted or URL token, a
    /// translated identifier, a namespace path, or a long disk number. FOR WRITE stores 1 as a long
    /// in WriteAccess; otherwise it stays null.
    /// </summary>
    [SyntaxSpecification(@"
        (
            quoted-string . Location = MakeString($) .
        |
            url-string . Location = MakeString($) .
        |
            identifier-with-suffix . Location = Translate($) .
        |
            FILE NamespacePathSpecifier . Location = $ .
        |
            DISK number . Location = MakeLong($) .
        )
        {
            FOR
            (
                WRITE . WriteAccess = MakeLong(1) .
            )
        }
    ")]
    public class PlatformVolumeOpenCommand : PlatformCommand, Interfaces.ICommandWithVolumeResult
    {
        public object Location;
        public object WriteAccess;          // Must be numerical for a container syntax to identifier the opening type.

        public PlatformVolumeOpenCommand()
        {
        }
    }

    public class PlatformWaitCommand : PlatformCommand
    {
        public object Condition;
    }

    public class ProfileInformation
    {
        public string Name;
    }

    [SyntaxSpecification]
    public class RestartCommand : PlatformCommand
    {
    }
}

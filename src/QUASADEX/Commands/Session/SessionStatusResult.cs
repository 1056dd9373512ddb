/*
 * Adds process, machine, identity and runtime details to the status header, and wraps arrays of
 * such results as a record source. The header uses slots 1 to 14. The slots here start at 21 and
 * skip 28 and 34, so a new field needs a number no other field in this hierarchy uses. Both types
 * render through SessionStatusToHtmlConverter.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;
using System.Collections.Generic;
using System.Security.Principal;

namespace QUASADEX.Commands.Session
{
    [SerializationSyntax(SyntaxIdentifier.SessionStatusResultTag)]
    [HtmlConverter("SessionStatusToHtmlConverter")]
    public class SessionStatusResult : SessionStatusResultHeader
    {
        [SerializationSyntax(21)]
        public string MainExecutable;

        [SerializationSyntax(22)]
        public string ProcessIdentifier;

        [SerializationSyntax(23)]
        public string MachineName;

        [SerializationSyntax(24)]
        public string HostDirectory;

        [SerializationSyntax(25)]
        public string AuthenticationMethod;

        /// <summary>
        /// Authentication, Channel and ParentTargetID are BinaryIdentifier values, unlike the
        /// string fields around them.
        /// </summary>
        [SerializationSyntax(26)]
        public BinaryIdentifier Authentication;

        [SerializationSyntax(27)]
        public BinaryIdentifier Channel;

        [SerializationSyntax(29)]
        public string AssetKey;

        [SerializationSyntax(30)]
        public string FrameworkVersion;

        [SerializationSyntax(31)]
        public string OSVersion;

        /// <summary>
        /// Untyped, so any object can be serialized in slot 32.
        /// </summary>
        [SerializationSyntax(32)]
        public object TargetStack;

        [SerializationSyntax(33)]
        public BinaryIdentifier ParentTargetID;

        /// <summary>
        /// Not initialized, so it is null until assigned.
        /// </summary>
        [SerializationSyntax(35)]
        public string[] RoleNames;

        [SerializationSyntax(36)]
        public string AccountName;

        [SerializationSyntax(37)]
        public int Bitness;

        [SerializationSyntax(38)]
        public string HomeDomain;

        [SerializationSyntax(39)]
        public string DefaultStorage;

        [SerializationSyntax(40)]
        public double SessionTTL;
    }

    [HtmlConverter("SessionStatusToHtmlConverter")]
    public class SessionStatusResultCollection : RecordSource<SessionStatusResult>
    {
        public SessionStatusResult[] Items;

        /// <summary>
        /// Returns the array itself, so a null Items gives null rather than an empty sequence.
        /// </summary>
        public override IEnumerable<object> GetRecords()
        {
            return Items;
        }
    }
}

/*
 * Abstract base with the common fields of a session status result, each tagged with a
 * serialization slot from 1 to 14. Declaration order differs from slot order: Kind is slot 5 yet
 * is declared second, so moving fields around must keep each number unchanged. StartTime,
 * NetworkKind, Version, Duration, URI and ServiceIdentifier carry HtmlHiddenCell.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;
using System;
using System.Security.Principal;

namespace QUASADEX.Commands.Session
{
    public abstract class SessionStatusResultHeader
    {
        [SerializationSyntax(1)]
        public BinaryIdentifier TargetID;

        /// <summary>
        /// Slot 5 despite its place in the declarations. Its number must stay unique across the
        /// header and SessionStatusResult.
        /// </summary>
        [SerializationSyntax(5)]
        public object Kind;

        [SerializationSyntax(2)]
        public BinaryIdentifier NetworkID;

        [SerializationSyntax(3)]
        public IIdentityReference Client;

        [SerializationSyntax(4)]
        public IIdentityReference Server;

        [SerializationSyntax(6)]
        [HtmlHiddenCell]
        public DateTime StartTime;

        [SerializationSyntax(7)]
        public ObjectState State;

        [SerializationSyntax(8)]
        [HtmlHiddenCell]
        public object NetworkKind;

        [SerializationSyntax(9)]
        [HtmlHiddenCell]
        public string Version;

        [SerializationSyntax(10)]
        public object ClientAddress;

        /// <summary>
        /// Kept as a string, not a TimeSpan.
        /// </summary>
        [SerializationSyntax(11)]
        [HtmlHiddenCell]
        public string Duration;

        [SerializationSyntax(12)]
        [HtmlHiddenCell]
        public string URI;

        [SerializationSyntax(13)]
        [HtmlHiddenCell]
        public string ServiceIdentifier;

        [SerializationSyntax(14)]
        public object ServerAddress;
    }
}

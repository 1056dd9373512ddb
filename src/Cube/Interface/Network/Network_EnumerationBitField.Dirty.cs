/*
 * Defines bit-flag enums for link route kinds, network options and route options, with extension
 * methods that test one flag each by masking with AND and comparing to zero. Flags combine with
 * OR, so Local | Node (0x05) makes both IsLocal and IsNode return true.
 */
using System;

namespace Cube.Interface.Network
{
    [Flags]
    public enum LinkRouteKind
    {
        Local = 0x01,
        Logical = 0x02,
        Node = 0x04,
        Physical = 0x08,
        Unattached = 0x10,
    }

    public static class LinkRouteKindExtensions
    {
        public static bool IsLocal(this LinkRouteKind kind) => (kind & LinkRouteKind.Local) != 0;
        public static bool IsLogical(this LinkRouteKind kind) => (kind & LinkRouteKind.Logical) != 0;
        public static bool IsNode(this LinkRouteKind kind) => (kind & LinkRouteKind.Node) != 0;
    }

    [Flags]
    public enum NetworkOptions
    {
        /// <summary>
        /// Default carries no bits, so combining it with other options changes nothing.
        /// </summary>
        Default = 0x00,
        AcceptDynamicSource = 0x01, // accept incoming messages from dynamic sources.
        FailOnInvalidAddress = 0x02, // fail on an unexpected server address during the establishment of the connection.
        QualityReporting = 0x04, // should connection status events be thrown?
    }

    [Flags]
    public enum RouteOptions
    {
        None = 0x00,
        Logical = 0x00,
        PreferTCP = 0x10,
        PreferUDP = 0x20, // checked in priority
        Silent = 0x80,
    }

    public static class RouteOptionsExtensions
    {
        /// <summary>
        /// PreferTCP (0x10) and PreferUDP (0x20) are separate bits, so WantTCP and WantUDP can both
        /// be true for one value.
        /// </summary>
        public static bool WantTCP(this RouteOptions options) => (options & RouteOptions.PreferTCP) != 0;
        public static bool WantUDP(this RouteOptions options) => (options & RouteOptions.PreferUDP) != 0;
        public static bool IsSilent(this RouteOptions options) => (options & RouteOptions.Silent) != 0;
    }
}

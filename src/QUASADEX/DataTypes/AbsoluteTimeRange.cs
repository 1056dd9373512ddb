/*
 * Plain holder of a start and an end DateTime in public mutable fields; nothing here checks their
 * order or their DateTimeKind.
 */
using System;
using System.ServiceModel;

using QUASADEX.Language;

using Common;
using Common.Data;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Commands;

using QUASADEX.Diagnostics;

namespace QUASADEX.DataTypes
{
    /// <summary>
    /// The absolute time range.
    /// </summary>
    public class AbsoluteTimeRange
    {
        public DateTime Start;
        public DateTime End;
    }
}

/*
 * Exposes a fixed list of MIF types through ITypeSet.GetTypes. Every call returns the same static
 * array.
 */
using Common;
using MIF.Abstract;
using MIF.Converters;
using MIF.Data;
using MIF.Data.Attributes;
using MIF.Diagnostics;
using MIF.Extensions;
using MIF.Reader;
using MIF.Serialization;
using System;
using System.Collections.Generic;

namespace MIF.Configuration
{
    internal class MIF_CommonComponentTypeSet : ITypeSet
    {
        /// <summary>
        /// The list mixes interfaces, abstract bases, data classes, static helpers and an
        /// attribute. Only Type objects are listed, and nothing is instantiated here.
        /// </summary>
        static readonly Type[] _types = new Type[]
        {
            typeof(IMISource),
            typeof(IMIEnumerator),
            typeof(MIConnector),
            typeof(MIDestination),
            typeof(MIEnumerator),
            typeof(MIManager),
            typeof(MISourceBase),
            typeof(MIStatefulObject),
            typeof(MISerializer),
            typeof(MIRecordSet),
            typeof(MIRecordSetFactory),
            typeof(MIResultExtensions),
            typeof(MIResultReader),
            typeof(MIQueryParser),
            typeof(MIQueryAnalyzer),
            typeof(MIRecordSetConverter),
            typeof(MICellTemplateAttribute),
            typeof(MIPipeNameGenerator),
            typeof(MISegment),
            typeof(MIRootSegment),
            typeof(MITraceFlag),
            typeof(MIErrorInfo),
			typeof(MIErrorConverter),
			typeof(MIAdapterParameters)
		};

        /// <summary>
        /// Callers get the shared array itself, not a copy.
        /// </summary>
        public IEnumerable<Type> GetTypes() => _types;
    }
}

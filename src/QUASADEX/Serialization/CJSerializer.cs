/*
 * Wraps Newtonsoft.Json with settings fixed at construction: a CRSerializationBinder built from
 * the given types plus JsonBinaryIdentifier, three custom converters, object type names written
 * into the JSON and null members omitted. Serialize and Deserialize share that one Settings
 * instance and run inside a TargetSerializationContext for the execution target, if any.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;
using Common;
using QUASADEX.Serialization.Json;
using QUASADEX.Serialization.Binary;
using System.Reflection;
using QUASADEX.Diagnostics;
using QUASADEX.Commands;
using QUASADEX.Interfaces;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// Provides a JSON serializer that is compatible with target environments.
    /// </summary>
    public class CJSerializer
    {
        /// <summary>
        /// Concat is deferred, so the binder receives the caller's types followed by
        /// JsonBinaryIdentifier.
        /// </summary>
        public CJSerializer(IEnumerable<System.Type> types, IExecutionTarget et = null )
        {
            types = types.Concat( _additionaltypes );
            _target = et;
            _binder = new CRSerializationBinder( types );
            Settings = new JsonSerializerSettings();
            Settings.Binder = _binder;
            Settings.Converters.Add( new QuasadexJsonExceptionConverter() );
            Settings.Converters.Add( new LocalObjectJsonConverter( _binder ) );
            Settings.Converters.Add( new QuasadexJsonDateTimeConverter() );
            Settings.Formatting = Formatting.Indented;
            Settings.TypeNameHandling = TypeNameHandling.Objects;
            Settings.NullValueHandling = NullValueHandling.Ignore;
        }

        /// <summary>
        /// Throws InvalidCastException when et does not implement IExecutionTargetCommands; the
        /// chained constructor is given null and leaves _target null, so et is stored afterwards.
        /// </summary>
        public CJSerializer(IExecutionTarget et)
            :this(  ((IExecutionTargetCommands)et).GetCommands() , null )
        {
            _target = et;
        }

        public JsonSerializerSettings Settings
        {
            get;
            private set;
        }

        /// <summary>
        /// Changes the shared Settings, so it affects every later Serialize call on this instance.
        /// </summary>
        public bool Indent
        {
            get { return this.Settings.Formatting == Formatting.Indented; }
            set { this.Settings.Formatting = value ? Formatting.Indented : Formatting.None; }
        }

        public virtual string Serialize( object o )
        {
            using (new TargetSerializationContext(_target))
                return JsonConvert.SerializeObject(o, Settings);
        }

        public virtual object Deserialize( string text )
        {
            using (new TargetSerializationContext(_target))
                return JsonConvert.DeserializeObject(text, Settings);
        }

        private readonly CRSerializationBinder _binder;

        private readonly IExecutionTarget _target;

        private static readonly Type[] _additionaltypes = new Type[]{ typeof( JsonBinaryIdentifier ) };
    }
}

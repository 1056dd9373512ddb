/*
 * Describes installed components, and collections of them, as serializable records. A
 * ComponentResult built from a Type takes the assembly name as ModuleName; unless an identifier is
 * given, it takes the type name passed through TrimSuffix with "Controller". The collection hands
 * its array to generic record handling through GetRecords.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QUASADEX.Attributes; 
using Common;
using Language = QUASADEX.Language;

namespace QUASADEX.Commands.Install
{
    [SerializationSyntax(SyntaxIdentifier.ComponentResult)]
    public class ComponentResult
    {
        public ComponentResult() { } 

        public ComponentResult(Type type, string identifier = null)
        {
            this.ComponentType = type;
            this.Identifier = identifier ?? type.Name.TrimSuffix("Controller");
            this.ModuleName = type.Assembly.GetName().Name;
        }

        [SerializationSyntax(2)]
        public string Identifier;

        [SerializationSyntax(1)]
        public object ComponentType;

        [SerializationSyntax(3)]
        public string ModuleName;

        [SerializationSyntax(4)]
        public string Version;

        [SerializationSyntax(5)]
        public string FullName;

    }

    [SerializationSyntax(SyntaxIdentifier.ComponentResultCollection)]
    public class ComponentResultCollection: RecordSource<ComponentResult>
    {
        [SerializationSyntax(1)]
        public ComponentResult[] Components;

        [Common.GeneratorIgnore]
        public override IEnumerable<object> GetRecords()
        {
            return this.Components;
        }

        public ComponentResultCollection()
        {
            // An empty array rather than null, so GetRecords on a default-constructed collection
            // yields an empty sequence.
            this.Components = new ComponentResult[0];
        }
        
        public ComponentResultCollection(IEnumerable<ComponentResult> results)
        {
            this.Components = results.ToArray();
        }

        public ComponentResultCollection(IEnumerable<Type> types)
        {
            // Passes t.Name as the identifier, so names built here skip the TrimSuffix step that
            // the single-type constructor applies by default.
            this.Components = types.Select(t => new ComponentResult(t, t.Name)).ToArray();
        }
    }

}

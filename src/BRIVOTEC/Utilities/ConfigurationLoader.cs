/*
 * Turns XML configuration documents into a list of actions that are later run against a network
 * adapter: binding and publishing listen endpoints, connecting to remote endpoints, and
 * constructing node objects by reflection. Documents are added with WithFile and an optional
 * instance tag with WithInstanceTag. The first Apply walks each document recursively through
 * Parse, which dispatches on element name, and caches the resulting delegates in a Lazy so later
 * Apply calls reuse them. Machine and Connect elements can be filtered by a wildcard condition
 * matched against the instance tag, or the host name when there is no tag.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;

namespace BRIVOTEC.Utilities
{
    using Common;
    using Common.Xml;
    using System;

    public class ConfigurationLoader
    {
        protected delegate void ApplyAction(INetworkAdapter adapter);
        /// <summary>
        /// Built on first access to Actions, so every document must be added before the first
        /// Apply; WithFile checks IsValueCreated to enforce this.
        /// </summary>
        private readonly Lazy<ApplyAction[]> _actions;
        private string _instancetag;

        public ConfigurationLoader()
        {
            _actions = new Lazy<ApplyAction[]>(this.ValidateActions);
            this.Documents = new List<XmlDocument>();
        }

        protected IEnumerable<ApplyAction> Actions => _actions.Value;
        public static string DefaultConfigurationFileName => "brivotec.xml";
        protected List<XmlDocument> Documents { get; }
        public string InstanceTag => _instancetag;
        /// <summary>
        /// Conditions are matched against this value; a non-null instance tag overrides the host
        /// name, so several instances on one host can select different sections.
        /// </summary>
        public string MachineName => this.InstanceTag ?? System.Environment.MachineName;
        public override string ToString() => this.GetType().Name;

        protected void Trace(string message)
        {
            Log.Create(LogSeverity.Debug)
                .WithHeader("[{0,-30}] {1}", this, message)
                .Submit();
        }

        public ConfigurationLoader WithFile(string filename)
        {
            if (_actions.IsValueCreated)
            {
                throw new System.InvalidOperationException($"E4056-25: action were already evaluated.");
            }

            var d = new XmlDocument();
            d.Load(filename);
            this.Documents.Add(d);
            return this;
        }

        public ConfigurationLoader WithInstanceTag(string instancetag)
        {
            _instancetag = instancetag;
            return this;
        }

        /// <summary>
        /// Parses each document root in the order the files were added. AddRange forces the lazy
        /// SelectMany and iterator chains, so unknown elements and unresolvable endpoints raise
        /// here, during the first Apply, rather than in WithFile.
        /// </summary>
        private ApplyAction[] ValidateActions()
        {
            var 
                actions = new List<ApplyAction>();

            foreach (var d in this.Documents)
            {
                actions.AddRange(this.Parse(d.DocumentElement));
            }

            return actions.ToArray();
        }

        private IEnumerable<ApplyAction> Parse(XmlElement e)
        {
            var
                actions = Enumerable.Empty<ApplyAction>();

            // Configuration only groups its children. Machine requires a non-empty condition and
            // includes its children only when it matches, while Connect is checked only when it
            // has a condition attribute. Any other element name throws, including one nested
            // inside a Machine.
            switch (e.LocalName)
            {
                case "Configuration":
                    actions = e.ChildNodes.OfType<XmlElement>().SelectMany(this.Parse);
                    break;

                case "Machine":
                    if (this.CheckMachineCondition(e.GetAttribute("condition")))
                    {
                        actions = e.ChildNodes.OfType<XmlElement>().SelectMany(this.Parse);
                    }
                    break;

                case "Connect":
                    if (e.HasAttribute("condition")==false || this.CheckMachineCondition(e.GetAttribute("condition")))
                    {
                        actions = this.ParseConnect(e);
                    }
                    break;

                case "Bind":
                    actions = this.ParseBind(e);
                    break;

                case "Node":
                    actions = ParseNode(e);
                    break;

                default:
                    throw new System.ArgumentException($"E4056-26: configuration element {e.LocalName.Quote()} was not accepted.");
            }

            return actions;
        }

        /// <summary>
        /// Yields a Bind action for the endpoint and at most one Publish action: an explicit public
        /// endpoint wins, and otherwise the bind endpoint itself is published when the publish
        /// attribute allows it.
        /// </summary>
        private IEnumerable<ApplyAction> ParseBind(XmlElement e)
        {
            var
                ispublic = XmlDocumentExtensions.ReadAttributeBoolean(e,"publish",true,false);
            var
                ep = ConfigurationLoader.ParseIPEndPoint(e.GetAttribute("endpoint"));
            var
                publicep = e.HasAttribute("public") ? ConfigurationLoader.ParseIPEndPoint(e.GetAttribute("public")) : null;

            yield return (adapter) => adapter.Bind(ep, BindAction.Bind);

            if (publicep != null)
            {
                yield return (adapter) => adapter.Bind(publicep, BindAction.Publish);
            }
            else
            if (ispublic)
            {
                yield return (adapter) => adapter.Bind(ep, BindAction.Publish);
            }
        }

        private IEnumerable<ApplyAction> ParseConnect(XmlElement e)
        {
            var
                ep = ConfigurationLoader.ParseIPEndPoint(e.GetAttribute("endpoint"));

            yield return (adapter) => adapter.Bind(ep, BindAction.Connect);
        }

        private IEnumerable<ApplyAction> ParseNode(XmlElement e)
        {
            var
                ctor = this.ResolveTypeConstructor(e.GetAttribute("type"));
            var
                plist = this.ParseCtorParams(ctor, e).ToArray();

            yield return (adapter) => this.CreateNode(adapter,ctor,plist);
        }

        /// <summary>
        /// Maps each constructor parameter, by name, to an attribute of the Node element: strings
        /// pass through and IPEndPoint values are parsed. An INetworkAdapter parameter with no
        /// attribute yields the INetworkAdapter Type object, which CreateNode replaces with the
        /// adapter being configured. Any other missing or unsupported parameter throws.
        /// </summary>
        private IEnumerable<object> ParseCtorParams(ConstructorInfo ctor, XmlElement e)
        {
            foreach (var p in ctor.GetParameters())
            {
                var
                    svalue = e.GetAttribute(p.Name);

                if (string.IsNullOrWhiteSpace(svalue) == false)
                {
                    if (typeof(string).IsAssignableFrom(p.ParameterType))
                    {
                        yield return svalue;
                        ;
                    }
                    else
                    if (typeof(IPEndPoint).IsAssignableFrom(p.ParameterType))
                    {
                        yield return Configuration4052.ParseIPEndPoint(svalue);
                        ;
                    }
                    else
                    {
                        throw new System.NotSupportedException($"E4052-13: parameter {p.Name.Quote()} type [{p.ParameterType}] was not supported.");
                    }
                }
                else
                {
                    if (p.ParameterType == typeof(INetworkAdapter))
                    {
                        yield return typeof(INetworkAdapter);
                    }
                    else
                    {
                        throw new System.NotSupportedException($"E4052-17: parameter {p.Name.Quote()} type [{p.ParameterType}] has no default value.");
                    }
                }
            }
        }

        /// <summary>
        /// Example: " !build-* " is trimmed and the leading "!" sets negation, so the result is
        /// true only when the machine name does not match the wildcard built from "build-*". A
        /// null, empty or whitespace condition throws.
        /// </summary>
        private bool CheckMachineCondition(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition) == false)
            {
                var
                    xnot = false;
                bool
                    match;

                condition = condition.Trim();

                if (condition.StartsWith("!"))
                {
                    condition = condition.Substring(1);
                    xnot = true;
                }

                match = WildcardFactory
                    .BuildWildcards(condition)
                    .IsMatch(this.MachineName);

                if (xnot)
                {
                    match = !match;
                }
                return match;
            }
            else
            {
                throw new System.ArgumentException($"E4056-30: condition required.");
            }
        }

        /// <summary>
        /// Runs when the action is applied, so the node is constructed only after any earlier bind
        /// and connect actions in document order have been applied to the adapter.
        /// </summary>
        private void CreateNode(INetworkAdapter adapter, ConstructorInfo ctor, object[] plist)
        {
            this.Trace($"M4056-29: create node [{ctor.DeclaringType.Name}] ...");

            for (int i = 0; i < plist.Length; i++)
            {
                if ((plist[i] as System.Type) == typeof(INetworkAdapter))
                {
                    plist[i] = adapter;
                    continue;
                }
            }

            var node = ctor.Invoke(plist.ToArray());
            // Start is optional: only a public instance method named Start is looked up, and
            // without one the node is constructed but not started.
            var start = ctor.DeclaringType.GetMethod("Start",BindingFlags.Instance|BindingFlags.Public);

            start?.Invoke(node, new object[] { });
        }

        /// <summary>
        /// Runs the actions in document order; the first call builds and caches them, so a later
        /// call repeats the same actions without reparsing.
        /// </summary>
        public void Apply(INetworkAdapter adapter)
        {
            foreach (var action in this.Actions)
            {
                action(adapter);
            }
        }

        /// <summary>
        /// A null filename falls back to the default name. Any exception from loading, parsing or
        /// applying is logged as a warning and swallowed, so a missing or invalid file leaves the
        /// adapter partly configured or unconfigured instead of failing the caller.
        /// </summary>
        public static void Apply(INetworkAdapter adapter, string filename = null, string instancetag = null)
        {
            filename = filename ?? DefaultConfigurationFileName;

            try
            {
                Log.CreateDebug()
                    .WithHeader($"M4058-06: configuration loading from {filename.Quote()} ...")
                    .Submit();

                new ConfigurationLoader()
                    .WithFile(filename)
                    .WithInstanceTag(instancetag)
                    .Apply(adapter);
            }
            catch (System.Exception error)
            {
                Log.Create(LogSeverity.Warning)
                    .WithHeader($"W4052-16: configuration failed to load {filename.Quote()}: {error.Message}")
                    .WithExceptionData(error)
                    .Submit();
            }
         }

        public static IPEndPoint ParseIPEndPoint(string svalue)
        {
            if (string.IsNullOrWhiteSpace(svalue)) throw new System.ArgumentException($"E4056-28: endpoint argument required.");

            var
                    speclist = svalue.Split(new char[] { ':' }, 2);
            var
                    port = 0;

            if (2 > speclist.Length) throw new System.ArgumentException($"E4056-28: endpoint argument port specification required.");

            if (int.TryParse(speclist[1], out port) == false) throw new System.ArgumentException($"E4056-28: endpoint argument port specification malformed.");

            if (IPAddress.TryParse(speclist[0], out var ip) == false)
            {
                ip = Dns.GetHostEntry(speclist[0])
                    .AddressList
                    .FirstOrDefault();

                if (ip == null) throw new System.ArgumentException($"E4056-28: endpoint argument {speclist[0].Quote()} was not resolved.");
            }

            return new IPEndPoint(ip, port);
        }

        /// <summary>
        /// Takes the first public constructor that reflection returns; because that order is not
        /// specified, a node class is best given a single public constructor.
        /// </summary>
        private ConstructorInfo ResolveTypeConstructor(string typename)
        {
            if (string.IsNullOrWhiteSpace(typename)) throw new System.ArgumentException($"E4849-06: element 'Node' requires 'type' attribute.");

            var
                ntype = Common.PartialTypeResolver.Resolve(typename);
            
            if (ntype == null) throw new System.ArgumentException($"E4849-07: node class [{typename}] was not found.");

            var
                nctor = ntype.GetConstructors().FirstOrDefault();

            if (nctor==null) throw new System.ArgumentException($"E4849-07: node class [{typename}] constructor was not found.");

            return nctor;
        }
    }
}

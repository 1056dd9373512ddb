/*
 * Drives a single-keystroke interactive loop over network adapters held in this process, with one
 * adapter marked current as the target of most commands. Callers register adapters and consensus
 * nodes through the fluent With methods, then call Run, which blocks until the user quits.
 * Components built on request by reflection are kept in a set and disposed when the loop ends,
 * whether normally or through an exception, or earlier on the 'z' key. Command output goes through
 * the information log, while prompts and choice lists are written directly to the console.
 */
namespace BRIVOTEC.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reflection;

    using BRIVOTEC.Consensus;
    using BRIVOTEC.Converters;
    using BRIVOTEC.Network;
    using BRIVOTEC.Network.Abstract;
    using BRIVOTEC.Network.Logical;
    using BRIVOTEC.Network.Logical.Data;
    using BRIVOTEC.Utilities.Abstract;

    using Common;
    using Common.Buffering;

    /// <summary>
    /// AC4049-02
    /// Provides a human-interface console to interact with
    /// an <see cref="INetworkAdapter"/>.
    /// </summary>
    /// <remarks>
    /// <para>The console target may part of a foreground process, or
    /// as a detached background service. In the former case, the
    /// console object may exist directly in the presentation module
    /// with the service logic. In the latter situation, the console,
    /// by itself or linked through a proxy, opens a conversation
    /// with the service logic through serial message exchange. The
    /// repertoire of commands that are made available to the console
    /// is extensible within particular applications by use of the
    /// <see cref="IAdapterConsoleContext"/>.</para><para/>
    /// 
    /// <para>This implementation of <see cref="AdapterConsole4047"/>
    /// targets a foreground service on a private <see cref="INetworkAdapter"/>.</para>
    /// </remarks>
    public class AdapterConsole4047
    {
        /// <summary>
        /// hold composed objects explicitly to control disposal
        /// </summary>
        private readonly HashSet<object> _components;

        /// <summary>
        /// Adapters are kept in the order they were added, and the 'a' key selects among them by
        /// that position.
        /// </summary>
        public List<INetworkAdapter> Adapters { get; }

        /// <summary>
        /// the currently selected <see cref="INetworkAdapter"/>
        /// </summary>
        public INetworkAdapter Current { get; private set; }

        /// <summary>
        /// Type names offered by the 'u' key. Each is passed to PartialTypeResolver to find the
        /// type to build, and a new list is created on every access.
        /// </summary>
        public List<string> ComponentTypeNames
            => new List<string>
            {
                "SocketProxyForwarder",
                "MIFNetworkService",
                "CubeMifHostService",
                "MIFClient"
            };

        /// <summary>
        /// Used by the endpoint prompt when the user enters a blank line.
        /// </summary>
        public string DefaultDestination => "127.0.0.19:1919";

        /// <summary>
        /// external provider object for comsensus nodes being tracked
        /// </summary>
        public List<INetworkNode> Nodes { get; }

        public string DefaultComponentTypeName = "SocketProxyForwarder";

        /// <summary>
        /// setup console instance for a service contained in the current process
        /// </summary>
        public AdapterConsole4047()
        {
            Adapters = new List<INetworkAdapter>();
            Nodes = new List<INetworkNode>();
            _components = new HashSet<object>();
        }

        /// <summary>
        /// Prefixes each message with the console tag and logs it at information level; all command
        /// output from this class passes through here.
        /// </summary>
        protected static void Trace(string message)
        {
            Log.CreateInformation()
                .WithHeader("AC4047: {0}", message)
                .Submit();
        }

        /// <summary>
        /// Reports the pool's byte counters. When withtags is set, it also lists each pool tag on
        /// its own line with a leading dash.
        /// </summary>
        public static void TraceBufferPool(bool withtags = false)
        {
            Trace($"M4061-15: buffer-pool: {BufferPool.Instance.BytesUsed} bytes used, {BufferPool.Instance.BytesActive} bytes active.");
            if (withtags)
            {
                Trace("buffer-pool tags:\n" + BufferPool.Instance.Tags.Select(t => "- " + t).ToSeparatorList("\n"));
            }
        }

        /// <summary>
        /// add a new <see cref="INetworkAdapter"/>
        /// </summary>
        public AdapterConsole4047 WithAdapter(INetworkAdapter adapter)
        {
            Adapters.Add(adapter);
            // Only the first adapter added becomes current automatically. Later additions leave
            // the selection unchanged until the 'a' key changes it.
            Current = Current ?? Adapters.First();
            return this;
        }

        /// <summary>
        /// initialize known consensus nodes
        /// </summary>
        public AdapterConsole4047 WithConsensusNodes(params INetworkNode[] nodes)
        {
            // These nodes are only listed by the 'n' key, and only those that implement
            // IConsensusNode.
            Nodes.AddRange(nodes);
            return this;
        }

        /// <summary>
        /// run until termination
        /// </summary>
        public void Run()
        {
            // The finally block disposes the components created with 'u', even when the loop exits
            // through an exception.
            try
            {
                RunGuarded();
            }
            finally
            {
                DisposeComponents();
            }
        }

        private void RunGuarded()
        {
            bool running = true;
            Trace("console starting ...");
            while (running)
            {
                Console.Write("AC4047> ");
                // ReadKey echoes the key, so the following WriteLine starts a fresh line. Each
                // command is a single keystroke, with no Enter needed.
                char cmd = Console.ReadKey().KeyChar;
                Console.WriteLine();
                int chosen;
                IPEndPoint destinationaddress;
                // Keys without a case, and 't', 'v' and 'w', do nothing, and the prompt repeats.
                switch(cmd)
                {
                case 'q':
                case 'x':
                    running = false;
                    break;
                case 'a':
                    // Each adapter is shown by its local address in both raw and display form. A
                    // cancelled choice returns -1, which leaves Current as it was.
                    if (0 <= (chosen = InputChooseFromListIndex(Adapters.Select(s => s.LocalAddress + " " + NetworkAddressConverter.ToDisplayString(s.LocalAddress)).ToList())))
                    {
                        Current = Adapters[chosen];
                    }
                    break;
                case 'l':
                    // A blank answer connects to DefaultDestination; a rejected endpoint skips the
                    // bind.
                    if (InputEndpoint(out destinationaddress))
                    {
                        Current.Bind(destinationaddress, BindAction.Connect);
                    }
                    break;
                case 'r':
                    if (Current != null)
                    {
                        Trace(CubeMifResultFormatter.RoutesToDebugString(Current));
                    }
                    break;
                case 's':
                    if (Current != null)
                    {
                        // The adapter is passed as it is, and PrintServiceCatalog looks up its
                        // catalog service.
                        PrintServiceCatalog(Current);
                    }
                    break;
                case 'b':
                    TraceBufferPool(false);
                    break;
                case 'c':
                    if (Current != null)
                    {
                        Trace(CubeMifResultFormatter.ConnectionsToDebugString(Current));
                    }
                    break;
                case 'n':
                    Trace($"consensus-nodes:\n");
                    foreach (IConsensusNode node in Nodes.OfType<IConsensusNode>())
                    {
                        Trace(ConsensusNodeToString(node));
                    }
                    break;
                case 'p':
                    // Uses the same endpoint prompt as 'l', but publishes with BindAction.Bind
                    // instead of connecting.
                    if (InputEndpoint(out destinationaddress))
                    {
                        Current.Bind(destinationaddress, BindAction.Bind);
                    }
                    break;
                case 't':
                    break;
                case 'u':
                    if (InputComponent(out object result))
                    {
                        Trace($"component [{result}] created.");
                        // Created components are remembered so they can be disposed on 'z' or on
                        // exit; the set holds each object only once.
                        _components.Add(result);
                    }
                    break;
                case 'v':
                    break;
                case 'w':
                    break;
                case 'y':
                    // Applies the default configuration file to the current adapter.
                    // Configuration4052 logs any errors instead of throwing them.
                    Configuration4052.Apply(Current);
                    break;
                case 'z':
                    // Disposes and forgets every created component while the console keeps
                    // running.
                    DisposeComponents();
                    break;
                // The help text lists only some of the handled keys; 'q', 'n', 'y' and 'z' also
                // work.
                case '?':
                    Trace("a: select adapter");
                    Trace("b: buffer-pool status");
                    Trace("c: connections status");
                    Trace("l: connect to remote");
                    Trace("p: publish endpoint");
                    Trace("r: routing-table");
                    Trace("s: service-resolver catalog");
                    Trace("u: start user component");
                    Trace("x: terminate");
                    break;
                }
            }
        }

        private void DisposeComponents()
        {
            // Only components that implement IDisposable are disposed, but Clear drops every
            // entry, disposable or not.
            foreach (IDisposable component in _components.OfType<IDisposable>())
            {
                component.Dispose();
            }
            _components.Clear();
        }

        private bool InputEndpoint(out IPEndPoint result)
        {
            result = null;
            try
            {
                Console.Write("destination endpoint [" + DefaultDestination + "]? ");
                string inputline = Console.ReadLine();
                // When input has ended, ReadLine returns null and Trim throws. The catch turns
                // that into a warning and a false result.
                inputline = inputline.Trim();
                if (inputline.Length == 0) inputline = DefaultDestination;
                // Success depends only on this parse. Any exception leaves result null, so the
                // method returns false.
                result = ConfigurationLoader.ParseIPEndPoint(inputline);
            }
            catch (Exception e1)
            {
                Log.CreateWarning()
                    .WithHeader("W4049-08: endpoint not accepted:\n"
                        + e1.ToSummaryString())
                            .Submit();
            }
            return result != null;
        }

        private bool InputComponent(out object result)
        {
            List<object> parameters = new List<object>();
            result = null;
            try
            {
                string componenttypename;
                // A cancelled choice throws here, so the shared catch logs it and result stays
                // null.
                if (null == (componenttypename = InputChooseFromList(ComponentTypeNames)))
                {
                    throw new ApplicationException("E4122-08: input operation aborted.");
                }
                Type componenttype = PartialTypeResolver.Resolve(componenttypename, null);
                // GetConstructors returns only public instance constructors, and the first one, in
                // reflection's order, is used.
                ConstructorInfo constructor = componenttype.GetConstructors().First();
                foreach (ParameterInfo parameter in constructor.GetParameters())
                {
                    // Constructor parameters are filled by type: the current adapter, a prompted
                    // string, or a declared default. Any other parameter aborts creation.
                    if (parameter.ParameterType == typeof(INetworkAdapter))
                    {
                        parameters.Add(Current);
                    }
                    else if (parameter.ParameterType == typeof(string))
                    {
                        Console.Write($"parameter {parameter.Name.Quote()} [" + parameter.DefaultValue + "]? ");
                        string inputstring = Console.ReadLine();
                        inputstring = inputstring.Trim();
                        // A blank answer takes the parameter's default. When none is declared,
                        // DefaultValue is DBNull, so the as cast yields null; the prompt above
                        // then shows empty brackets.
                        if (inputstring.Length == 0) inputstring = parameter.DefaultValue as string;
                        parameters.Add(inputstring);
                    }
                    else if (parameter.HasDefaultValue)
                    {
                        parameters.Add(parameter.DefaultValue);
                    }
                    else
                    {
                        throw new NotSupportedException("E4050-02: paramter type [" + parameter.ParameterType + "] was not supported.");
                    }
                }

                Trace($"component [{componenttype}] creating ...");
                result = constructor.Invoke(parameters.ToArray());
                // A component that does not implement INetworkNode is still kept; this check only
                // warns.
                if (!(result is INetworkNode))
                {
                    Log.Warning("W4050-12: component [{0}] does not implement [INetworkNode].", result);
                }
                // A public instance Start is invoked with no arguments if the type declares one.
                // Because result is already set, a component whose Start throws is still reported
                // as created and is kept for disposal.
                MethodInfo methodstart = componenttype.GetMethod("Start", BindingFlags.Instance | BindingFlags.Public);
                if (methodstart != null)
                {
                    Trace($"component [{componenttype}] start ...");
                    methodstart.Invoke(result, new object[] { });
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine("#####");
                Log.CreateWarning()
                    .WithHeader("W4050-01: component creation failed:\n"
                        + e1.ToSummaryString())
                            .Submit();
            }
            return result != null;
        }

        public string InputChooseFromList(List<string> strings)
        {
            int low = 0;
            int chosen = InputChooseFromListIndex(strings);
            // Maps the index back to its text, or returns null when the user cancelled.
            return low <= chosen ? strings[chosen] : null;
        }

        public int InputChooseFromListIndex(List<string> strings)
        {
            int result;
            int count = strings.Count;
            for (int queuing = 0; queuing < count; queuing++)
            {
                // Entries are numbered from 1, in list order.
                Console.WriteLine($"{queuing + 1}) {strings[queuing]}");
            }
            result = 0;
            Console.Write("?? choice (press 'x' to cancel) > ");
            for (; ; )
            {
                char keychar = Console.ReadKey().KeyChar;
                // Escape (27) or 'x' cancels. Any other key outside the valid range is ignored,
                // and reading continues.
                if (keychar == 27 || keychar == 'x')
                {
                    break;
                }
                // Only digits 1 to 9 are accepted, so at most the first nine entries can be
                // chosen. For example, with three entries, pressing '5' gives 5 > 3, so result
                // resets to 0 and the loop waits; pressing '2' then breaks with result 2.
                if ('0' < keychar && keychar <= '9')
                {
                    result = keychar - '0';
                    if (0 < result && result <= count)
                    {
                        break;
                    }
                    result = 0;
                }
            }
            Console.WriteLine();
            // Zero means no choice and becomes -1; otherwise the one-based key becomes a
            // zero-based index, so 2 returns 1.
            return (result == 0) ? -1 : (result - 1);
        }

        public static void PrintServiceCatalog(object catalog)
        {
            // Accepts either an adapter, whose catalog is fetched as a service, or a catalog
            // directly. Anything else, including an adapter without a catalog, prints nothing.
            if (catalog is INetworkAdapter adapter)
            {
                catalog = adapter.GetService(typeof(IServiceCatalog));
            }
            if (catalog is IServiceCatalog servicecatalog)
            {
                Trace(CubeMifResultFormatter.ServiceCatalogToDebugString(servicecatalog));
            }
        }

        public static string ConsensusNodeToString(IConsensusNode node)
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            // Only the node's address is written.
            buffer.AppendLine($"TODO: consensus node {node.Address} (incomplete):");
            return buffer.ToString();
        }

        public static string AddressManagerToString()
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            foreach (NetworkAddress address in NetworkAddressManager.AM.Addresses)
            {
                var key = address.PublicKey;
                // Writes one line per address: the address, '*' when its key holds a private key
                // and a blank otherwise, the key identifier, and the network name. An address
                // without a key gets an empty identifier.
                buffer.AppendFormat("  {0} {1} {2} {3}", address, (key != null && key.HasPrivateKey ? "*" : " "), key?.KeyIdentifier.To7String(), address.NetworkName);
                buffer.AppendLine();
            }
            return buffer.ToString();
        }
    }
}

/*
 * Runs text commands as instruction objects and lets them call the network as a node of their own.
 * A command line is split into tokens, and the first token is looked up in a map built once from
 * the attributes on the command type set. The matching instruction is then built and executed with
 * this console as its context. Remote calls are queued as events: the handler stamps and registers
 * each request by its timestamp and dispatches it through the adapter. A response arriving through
 * Transact is matched by its request timestamp to complete the waiting call. The console binds
 * itself to the adapter and allocates its address only on first use.
 */
namespace BRIVOTEC.Utilities
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    using BRIVOTEC.Configuration;
    using BRIVOTEC.Network;
    using BRIVOTEC.Network.Logical;
    using BRIVOTEC.Network.Logical.Data;
    using BRIVOTEC.Utilities.Abstract;

    using Common;
    using Common.Stateful;

    using Alias = BRIVOTEC.Network.Logical.NetworkAddressManager;
    using BRIVOTEC.Security;

    /// <summary>
    /// AC4850-01
    /// </summary>
    /// <remarks>
    /// <para>This implementation of the <see cref="IAdapterConsole"/> interface is
    /// an Ethernet-access friendly <see cref="INetworkNode"/> itself, and relies on
    /// it's service-context access for commands it does not support.</para>
    /// </remarks>
    public class AdapterConsole4850 : StatefulObject, IAdapterConsole, IAdapterConsoleContext, INetworkNode
    {
        /// <summary>
        /// Named test actions, guarded by a lock on the dictionary itself. Adding an existing name
        /// again replaces the earlier action.
        /// </summary>
        private Dictionary<string,Action<AdapterConsole4850>> _tests
            = new Dictionary<string, Action<AdapterConsole4850>>();

        /// <summary>
        /// Evaluating this binds the console to the adapter, so the bind happens once, on the first
        /// remote call or the first Node access.
        /// </summary>
        private readonly Lazy<INetworkNode> _node;
        private readonly Lazy<NetworkAddress> _address;
        /// <summary>
        /// Pending outbound requests, keyed by the request message's timestamp, which responses
        /// echo back as RequestTimestamp. Every access takes a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<DateTime, OutboundTransactionEvent> _outbound;

        private class OutboundTransactionEvent : WaitableEventTaskBase<Message, Message>
        {
            public OutboundTransactionEvent(Message parameters) : base(parameters) { }
        }

        /// <summary>
        /// Built once per process from the command type set. If a token appears twice, Add throws,
        /// and the Lazy rethrows that same error on every later access.
        /// </summary>
        private static Lazy<IReadOnlyDictionary<string, Type>> _commandmap
            = new Lazy<IReadOnlyDictionary<string, Type>>(ValidateCommandMap);

        /// <summary>
        /// lazily bound node for <see cref="IAdapterConsoleContext.Node" />
        /// </summary>
        INetworkNode IAdapterConsoleContext.Node => _node.Value;

        public INetworkAdapter Adapter { get; }

        /// <summary>
        /// console active address
        /// </summary>
        public NetworkAddress Address => _address.Value;

        protected IReadOnlyDictionary<string, System.Type> CommandMap => _commandmap.Value;

        public object ServiceContext { get; private set; }

        public IEnumerable<string> TestNames => _tests.Keys;

        /// <summary>
        /// maintain adapter reference
        /// </summary>
        public AdapterConsole4850(INetworkAdapter adapter)
        {
            // The adapter is required; binding, dispatch and default recipients all depend on it.
            Adapter = adapter ?? throw new ArgumentNullException("adapter");
            _outbound = new Dictionary<DateTime, OutboundTransactionEvent>();
            _node = new Lazy<INetworkNode>(ValidateNode);
            _address = new Lazy<NetworkAddress>(ValidateAddress);
            // Events queued as OutboundTransactionEvent go to ProcessOutboundTransaction, which is
            // how RemoteCall requests reach the adapter.
            AddHandler<OutboundTransactionEvent>(ProcessOutboundTransaction);
        }

        private bool ShowIO => true;

        protected void TraceIO(string prefix, Message message)
        {
            if (ShowIO)
            {
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1,-5} <{2}|{3}|{4}> [{5,-30}]:"
                        , this, prefix, message.Sender, message.Recipient, message.Timestamp.Ticks, message)
                        .WithData(message.ToDebugString())
                            .Submit();
            }
        }

        public AdapterConsole4850 WithServiceContext(object servicecontext)
        {
            ServiceContext = servicecontext;
            return this;
        }

        public AdapterConsole4850 WithTest(string name, Action<AdapterConsole4850> action)
        {
            lock (_tests)
            {
                _tests[name] = action;
            }
            return this;
        }

        private static IReadOnlyDictionary<string, System.Type> ValidateCommandMap()
        {
            Dictionary<string, System.Type> commandmap = new Dictionary<string, System.Type>();
            foreach (Type ctype in new BRIVOTEC_AdapterConsoleCommandTypeSet().GetTypes())
            {
                foreach (AdapterCommandAttribute knownattribute in ctype.GetCustomAttributes<AdapterCommandAttribute>())
                {
                    foreach (string knowntoken in knownattribute.Tokens)
                    {
                        // Every token of every attribute maps to its type, so tokens act as
                        // aliases. Keys keep their declared case, but RunCommand lowercases its
                        // input, so only lowercase tokens can match.
                        commandmap.Add(knowntoken, ctype);
                    }
                }
            }
            return commandmap;
        }

        private NetworkAddress ValidateAddress()
        {
            // Allocated from the address manager on first access, then reused as the default
            // sender of every outbound message.
            NetworkAddress addr = Alias.AllocateAddress("B");
            Trace($"M4851-05: using address {addr}.");
            return addr;
        }

        private INetworkNode ValidateNode()
        {
            Adapter.Bind(this, BindAction.Bind);
            return this;
        }

        void IAdapterConsoleContext.WriteOutputText(string text)
        {
            Trace(true, LogSeverity.Information, text);
        }

        async Task<Message> IAdapterConsoleContext.RemoteCall(Message request)
        {
            // Touching the node first binds the console to the adapter before the request is
            // dispatched, so the response can come back through Transact.
            INetworkNode node = _node.Value;
            // The request gets three seconds. Whichever task finishes first decides between
            // returning the response and throwing TimeoutException.
            Task delay = Task.Delay(TimeSpan.FromSeconds(3));
            Task<Message> call = QueueEvent(new OutboundTransactionEvent(request)).Task;
            Task finished = await Task.WhenAny(delay, call);
            Message response;
            if (finished == call)
            {
                // The call task has finished by this point; if it faulted, reading Result rethrows
                // the error wrapped in an AggregateException.
                response = call.Result;
            }
            else
            {
                throw new TimeoutException("E4851-11: remote call timeout.");
            }
            TraceIO("ac-->", response);
            return response;
        }

        private Exception ExtractMessageError(Message message)
        {
            return new ApplicationException($"E4851-14: message [{message}] not accepted.");
        }

        void IAdapterConsoleContext.SetTraceFlag(string argument, bool disable)
        {
            Type ctype = PartialTypeResolver.Resolve(argument, null);
            if (ctype != null)
            {
                if (ClassTrace.SetTrace(ctype, !disable))
                {
                    Trace($"M5181-01: trace flag {ctype.Name.SQLIDQuote()} {(disable ? "disabled" : "enabled")}.");
                }
            }
            else
            {
                Log.Warning("E5179-07: trace flag {0} was not found.", argument.Quote());
            }
        }

        IEnumerable<Message> INetworkNode.Transact(Message message)
        {
            // Because this method is an iterator, none of this runs until the caller enumerates
            // the result. Only a response whose request timestamp matches a pending request
            // completes it; any other message is warned about. Nothing is ever yielded.
            if (message.IsResponse && (LookupOutbound(message) is OutboundTransactionEvent outbound))
            {
                outbound.Result = message;
                outbound.Complete(null);
            }
            else
            {
                Warning(true, $"W4851-13: message [{message}] was not accepted.");
            }
            yield break;
        }

        public void RunInteractive()
        {
            bool running = true;
            var commandline = new CommandTokenizer();
            while (running)
            {
                Console.Write("CUNE4850> ");
                string[] arguments = commandline.Split(Console.ReadLine());
                // Blank lines are skipped; the loop ends only when RunCommand returns false.
                if (arguments.Length != 0)
                {
                    running = RunCommand(arguments);
                }
            }
        }

        public bool RunCommandLine(string commandline)
        {
            var tokenizer = new CommandTokenizer();
            string[] arguments = tokenizer.Split(commandline);
            // An empty line counts as success, and the session keeps going.
            return arguments.Length == 0 || RunCommand(arguments);
        }

        public bool RunCommand(string[] arguments)
        {
            Instruction command;
            // Only the first token is lowercased before lookup; the whole array is passed on
            // unchanged to the command.
            string commandtoken = arguments.First().ToLower();
            if (!CommandMap.TryGetValue(commandtoken, out Type ctype))
            {
                // The exit words apply only when no command in the map claims them. Every other
                // outcome returns true, so the session continues.
                switch (commandtoken)
                {
                case "x":
                case "exit":
                    return false;
                default:
                    Warning(true, $"E4850-07: command {commandtoken.Quote()} was not supported.");
                    return true;
                }
            }
            try
            {
                // A public static Parse receives the whole argument array, including the command
                // token. Without one, the type needs a parameterless constructor, and the
                // arguments are ignored.
                MethodInfo parsefactory = ctype.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static);
                if (parsefactory != null)
                {
                    command = (Instruction)parsefactory.Invoke(null, new object[] { arguments });
                }
                else
                {
                    command = (Instruction)Activator.CreateInstance(ctype);
                }
            }
            catch (Exception e1)
            {
                // Reflection wraps exceptions thrown by Parse, so the error is pruned to its
                // significant part before it is reported.
                e1 = e1.PruneToSignificant();
                Warning(true, $"E4850-08: command parsing error: {e1.Message}", e1);
                return true;
            }
            try
            {
                // Blocks until the instruction's task finishes; failures are logged and do not end
                // the session.
                command.Execute(this).Wait();
            }
            catch(Exception e1)
            {
                Warning(true, $"E4850-09: CUBE.NET console command execution error:\n{e1.ToSummaryString()}", e1);
            }
            return true;
        }

        private Message RegisterOutbound(OutboundTransactionEvent e)
        {
            Message message = e.Parameters;
            // A unique time is stamped only when the caller left the timestamp unset. This
            // timestamp is the key that responses are matched on, and a second pending request
            // with the same timestamp makes Add throw.
            message.Timestamp = (default(DateTime) == message.Timestamp ? Common.UniqueTimeSource.GetUniqueTime() : message.Timestamp);
            message.Sender = message.Sender ?? Address;
            // The default sender is the console's own address, and the default recipient is the
            // adapter's local address.
            message.Recipient = message.Recipient ?? Adapter.LocalAddress;
            lock (_outbound)
            {
                _outbound.Add(message.Timestamp, e);
            }
            return message;
        }
        private void FailOutbound(OutboundTransactionEvent e, Exception error)
        {
            lock (_outbound)
            {
                // Removes the registration, then completes the event with the error, so the
                // waiting caller sees the failure.
                _outbound.Remove(e.Parameters.Timestamp);
            }
            e.Complete(error);
        }

        private OutboundTransactionEvent LookupOutbound(Message message)
        {
            OutboundTransactionEvent e;
            lock (_outbound)
            {
                _outbound.TryGetValue(message.RequestTimestamp, out e);
            }
            return e;
        }

        public Task RunTest(string name)
        {
            Action<AdapterConsole4850> action;
            lock (_tests)
            {
                _tests.TryGetValue(name, out action);
            }
            if (action == null)
            {
                // An unknown name throws synchronously. A found action runs on a task, and its
                // exceptions surface through the returned task.
                throw new ArgumentException($"E5209-17: test {name.Quote()} was not found.");
            }
            Task task = Task.Factory.StartNew(() => action(this));
            return task;
        }

        private void ProcessOutboundTransaction(OutboundTransactionEvent e)
        {
            try
            {
                // Registration comes before dispatch, so a fast response can already find its
                // pending entry. A failure in either step fails the request.
                Message message = RegisterOutbound(e);
                TraceIO("<--ac", message);
                Adapter.Dispatch(message, null);
            }
            catch (Exception exc)
            {
                FailOutbound(e, exc);
            }
        }
    }
}

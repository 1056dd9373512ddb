/*
 * Sets up a socket proxy forwarder or a stub for a named service. Parse walks the tokens with a
 * small state machine: state 0 reads the command word, state 1 reads options and positional
 * values, and state 2 takes the value that follows the destination option. ExecuteOverride then
 * creates either a stub or a forwarder on the current adapter and starts it. Only the forwarder
 * requires a service name and a local endpoint.
 */
namespace BRIVOTEC.Utilities.Commands
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Common;
    using BRIVOTEC.Components.SocketProxy;
    using BRIVOTEC.Converters;
    using BRIVOTEC.Utilities.Abstract;

    /// <summary>
    /// Operates the socket forwarder.
    /// </summary>
    [AdapterCommand("proxy", "stub")]
    internal class SocketProxyInstruction : Instruction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SocketProxyInstruction()
        {

        }

        /// <summary>
        /// True when the command word was "stub", which makes ExecuteOverride install a stub
        /// instead of a forwarder.
        /// </summary>
        public bool IsStub { get; set; }

        /// <summary>
        /// Local Endpoint
        /// </summary>
        public string LocalEndpoint { get; set; }

        /// <summary>
        /// Remote Destination
        /// </summary>
        public string RemoteDestination { get; set; }

        /// <summary>
        /// Name of the service with which the session shall be associated.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Parses an instruction from command line arguments.
        /// </summary>
        /// <param name="arguments">Command line arguments</param>
        public static SocketProxyInstruction Parse(string[] arguments)
        {
            var state = 0;
            var result = new SocketProxyInstruction();

            foreach (var argument in arguments)
            {
                if (0 == state)
                {
                    switch (argument)
                    {
                        case "proxy":
                            break;

                        case "stub":
                            result.IsStub = true;
                            break;
                    }
                    // Any first token moves parsing to state 1, whether or not it is a known
                    // command word.
                    state = 1;
                }
                else if (1 == state)
                {
                    if (argument.StartsWith("-"))
                    {
                        switch (argument)
                        {
                            case "-d":
                            case "--destination":
                                // The next token becomes the destination as it stands, even if it
                                // starts with a dash; if "-d" is the last token, the destination
                                // stays null.
                                state = 2;
                                break;

                            default:
                                throw new ArgumentException(
                                    $"E5175-35: option {argument.Quote()} was not supported.");
                        }
                    }
                    else if (result.ServiceName == null)
                    {
                        result.ServiceName = argument;
                    }
                    else if (result.LocalEndpoint == null)
                    {
                        result.LocalEndpoint = argument;
                    }
                    else
                    {
                        throw new ArgumentException(
                            $"E5175-36: unexpected token {argument.Quote()}.");
                    }
                }
                else if (2 == state)
                {
                    result.RemoteDestination = argument;
                    // Returning to state 1 lets positional arguments and options follow the
                    // destination.
                    state = 1;
                }
            }

            return result;
        }

        /// <inheritdoc cref="Instruction.ExecuteOverride()"/>
        protected override Task ExecuteOverride()
        {
            if (!this.IsStub)
            {
                this.InstallProxy();
            }
            else
            {
                this.InstallStub();
            }

            return Task.FromResult(0);
        }

        private void InstallStub()
        {
            // The stub uses only the service name and ignores the local endpoint and destination
            // values.
            var s = new SocketProxyStub(this.Adapter, this.ServiceName);

            s.Start();
        }

        private void InstallProxy()
        {
            // The required values are checked before the endpoint text is parsed, so a missing
            // value fails with its own message.
            if (this.ServiceName == null)
            {
                throw new ArgumentException("E5175-39: service-name specification required.");
            }

            if (this.LocalEndpoint == null)
            {
                throw new ArgumentException("E5175-39: local endpoint specification required.");
            }

            var localEndpointIPEndpoint =
                NetworkAddressConverter.ParseIPEndPoint(this.LocalEndpoint, null, true);

            // The remote destination is passed on as parsed and may be null when "-d" was not
            // given.
            var forwarder =
                new SocketProxyForwarder(
                    this.Adapter, this.ServiceName, localEndpointIPEndpoint,
                    this.RemoteDestination);

            forwarder.Start();
        }
    }
} 

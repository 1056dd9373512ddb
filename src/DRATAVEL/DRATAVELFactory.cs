/*
 * Creates repository clients from an absolute endpoint URI string, chosen by its scheme. http and
 * https map to the Factory.ICubeHttpClient interface and crrp to Factory.ICubeNetClient. Any other
 * scheme uses a delegate added through RegisterFactory. For the interface cases ObjectFactory
 * supplies the concrete type, which Activator builds with its parameterless constructor. Before
 * any lookup, GetClient runs a one-time step that resolves a type by name and invokes its public
 * static RegisterDriver method, so drivers registered there are visible afterwards. Every client
 * that GetClient returns gets the credential and the original endpoint string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common;
using DRATAVEL.Serialization;

namespace DRATAVEL
{
    public static class DRATAVELFactory
    {
        /// <summary>
        /// Resolved through PartialTypeResolver at first use; its RegisterDriver must be public,
        /// static and parameterless, since it is invoked with an empty argument array.
        /// </summary>
        private const string ContingentManagerTypeName = "BRIVOTEC.Consensus.Client.CubeContingentManager";

        /// <summary>
        /// Set before the registration attempt, so a missing or failing RegisterDriver is not
        /// retried on later calls.
        /// </summary>
        private static bool _wascutyregistered;

        /// <summary>
        /// Keyed by URI scheme with the default, case-sensitive comparer; Uri.Scheme is lower-case,
        /// so a scheme registered in upper case would never match.
        /// </summary>
        private static readonly Dictionary<string, ClientFactory> _factories = new Dictionary<string, ClientFactory>();


        public delegate ICUBE4365Client ClientFactory( Uri uri, object credential );


        /// <summary>
        /// Dictionary.Add throws ArgumentException when a scheme is registered twice; registering
        /// http, https or crrp has no effect because GetClient handles those schemes before
        /// consulting this table.
        /// </summary>
        public static void RegisterFactory( string scheme, ClientFactory factory )
        {
            lock( _factories )
            {
                _factories.Add( scheme, factory );
            }
        }


        /// <summary>
        /// Returns a new serializer on each call, though the tag map it uses is shared statically.
        /// </summary>
        public static ICUBEBinarySerializer GetSerializer() => new CUBE4450Serializer();


        public static ICUBE4365Client GetClient( string epuri, object credential = null )
        {
            ICUBE4365Client result = null;

            InitializeCubeUnityFactory();

            // A relative or malformed string such as "repo/x" fails here and ends in the
            // ArgumentException below.
            if( Uri.TryCreate( epuri, UriKind.Absolute, out var uri ) )
            {
                Type clienttype = null;

                switch( uri.Scheme )
                {
                case "http":
                case "https":
                    clienttype = typeof( Factory.ICubeHttpClient );
                    break;

                case "crrp":
                    clienttype = typeof( Factory.ICubeNetClient );
                    break;

                default:
                    // Only reached for schemes other than http, https and crrp.
                    if( _factories.TryGetValue( uri.Scheme, out var factory ) )
                    {
                        result = CreateFromSchemeFactory( uri, credential, factory );
                    }
                    else
                    {
                        throw new NotSupportedException( "E5166-09: repository endpoint scheme " + uri.Scheme.Quote() + " was not supported." );
                    }
                    break;
                }

                // Non-null here only when a registered scheme factory produced the client.
                if( null == result )
                {
                    var instancetype = ObjectFactory.TryGetInstanceType( clienttype );

                    if( null == instancetype )
                    {
                        throw new NotSupportedException( "E5166-10: CUBE driver implementation for " + clienttype.Name.SQLIDQuote() + " was not found." );
                    }

                    // The resolved type needs a public parameterless constructor, and the cast
                    // fails if it does not implement ICUBE4365Client.
                    result = ( ICUBE4365Client )Activator.CreateInstance( instancetype );
                }

                // Overwrites whatever a scheme factory may have set; Location receives the
                // unparsed endpoint string rather than the Uri.
                result.Credential = credential;
                result.Location = epuri;
            }
            else
            {
                throw new ArgumentException( "E5166-08: repository endpoint URI expected." );
            }

            return result;
        }


        private static ICUBE4365Client CreateFromSchemeFactory( Uri uri, object credential, ClientFactory factory )
        {
            return factory.Invoke( uri, credential );
        }


        private static void InitializeCubeUnityFactory()
        {
            if( !_wascutyregistered )
            {
                _wascutyregistered = true;

                var managertype = PartialTypeResolver.Resolve( ContingentManagerTypeName, null );
                var register = managertype.GetMethod( "RegisterDriver", BindingFlags.Static | BindingFlags.Public );

                if( null != register )
                {
                    register.Invoke( null, new object[ 0 ] );
                }
                else
                {
                    Log.Warning( "W5239-12: driver registration unavailable." );
                }
            }
        }
    }
}

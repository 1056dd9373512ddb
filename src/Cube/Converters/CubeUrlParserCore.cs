/*
 * Reads CUBE URLs by splitting them on every colon and stepping through the parts with one shared
 * enumerator. Each recognized piece is reported through a virtual OnMatch callback that a subclass
 * overrides. Initialize must run before Parse, and Finish afterwards. ReadNext skips empty parts
 * and sets AtEof when the parts run out, and Parse ends with ReadEof, so any leftover part is an
 * error.
 */
using Common;
using Cube;
using Cube.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Cube.Converters
{
    /* ---------------------------------------------------------------------------
     * CubeUrlParserCore
     * ---------------------------------------------------------------------------
     * <summary>
     * Parser that splits CUBE URLs into their parts.</summary>
     *
     *  cubeurl := "cube:" cubeTranslationSpecifier ( ":udp:" address ":" port )? ( ":service:" serviceIdentifier )?
     *           | "udp:" address ":" port
     *
     *  cubeTranslationSpecifier := charstring | logicalNetworkAddress | EMPTY-ABNF
     *
     *  address := ipAddress | hostname
     *
     *  port := uint16
     *
     *  logicalNetworkAddress := base32
     *
     *  udp := "udp"
     *
     *  cube := "cube"
     *
     *  service := "service"
     * ------------------------------------------------------------------------*/
    public abstract class CubeUrlParserCore
    {
        /// <summary>
        /// Becomes true inside ReadNext when no parts remain, and is reset by Initialize.
        /// </summary>
        protected bool AtEof { get; private set; }
        protected string Current { get { return _it.Current; } }

        /* ---------------------------------------------------------------------
         *  Parse
         * -------------------------------------------------------------------*/
        protected void Parse()
        {
            // The first non-empty part is the scheme; a URL with no non-empty parts throws
            // E2756-03 here.
            ReadNext();
            switch (Current)
            {
                case "cube":
                    ParseCube();
                    break;
                case "udp":
                    ParsePhysicalAddress();
                    break;
                default:
                    throw new CubeUriException($"E2756-04: CUBE unexpected URI scheme {Current.Quote()}.");
            }
            ReadEof();
        }

        /// <summary>
        /// Enters with Current on "cube" and reads the optional contingent, logical address, udp
        /// section and service section in that fixed order.
        /// </summary>
        protected void ParseCube()
        {
            // cube:
            ReadNext();

            // Read hostname
            if (NameValidation.ValidateHostName(Current))
            {
                OnMatchContingent(Current);
                // Parts are optional from here on, so "cube:q1" is a complete URL.
                ReadNext(mayeof: true);
            }

            // Read lnaid.
            if (NameValidation.ValidateBase32Identifier(Current))
            {
                OnMatchLogicalAddress(Base32Encoding.GetBytes(Current));
                ReadNext(mayeof: true);
            }

            // Read optional udp:ipaddress:port
            switch (Current)
            {
                case "udp":
                    ParsePhysicalAddress();
                    // ParsePhysicalAddress leaves Current on the port, so this moves past it.
                    ReadNext(mayeof: true);
                    break;
            }

            // Every part still left must start a service section; anything else throws E2756-10.
            while (!AtEof)
            {
                switch (Current)
                {
                    case "service":
                        // ReadServiceIdentifier consumes every remaining part, so this loop runs
                        // at most once. Example: "cube:q1:service:a:b" reports "a:b".
                        OnMatchServiceIdentifier(ReadServiceIdentifier());
                        ReadNext(mayeof: true);
                        break;
                    default:
                        throw new CubeUriException("E2756-10: CUBE expected service, found " + Current.Quote() + ".");
                }
            }
        }

        protected void ParsePhysicalAddress()
        {
            ReadNext(false);
            IPAddress ip;
            // An IP address is tried first; any other part must pass host-name validation or be
            // "localhost", and is reported in lower case.
            if (IPAddress.TryParse(Current, out ip))
                OnMatchIPAddress(ip);
            else if (NameValidation.ValidateHostName(Current) || Current == "localhost" )
                OnMatchHostName(Current.ToLower());
            else
                throw new CubeUriException($"E2756-06: CUBE expected hostname or IP address, got {Current.Quote()}.");

            ReadNext(false);
            int port;
            // Any text that int.TryParse accepts is reported as the port.
            if (int.TryParse(Current, out port))
                OnMatchPort(port);
            else
                throw new CubeUriException("E2756-12: CUBE expected numeric port specification.");

        }

        protected void Initialize(string uri)
        {
            // Example: "cube::q1" splits into "cube", "" and "q1", and ReadNext later skips the
            // empty part.
            string[] work = uri.Split(':');

            // _it must always be a valid enumeration.
            _it = work.OfType<string>().GetEnumerator();
            AtEof = false;
        }

        protected void Finish()
        {
            // Current and ReadNext dereference _it, so after this the parser cannot be used until
            // Initialize runs again.
            _it = null;
        }

        /// <summary>
        /// Returns true with Current on the next non-empty part. At the end it sets AtEof and then
        /// either throws, when mayeof is false, or returns false.
        /// </summary>
        protected bool ReadNext(bool mayeof = false)
        {
            // Keeps the last part read so the error message can name what the missing part should
            // have followed.
            var saved = Current;
            for (; ; )
            {
                if (!_it.MoveNext())
                {
                    AtEof = true;
                    if (!mayeof)
                        throw new CubeUriException("E2756-03: CUBE expected URI part after " + saved.Quote() + ".");
                    return false;
                }

                if (0 < Current.Length)
                    return true;
            }
        }

        protected void ReadEof()
        {
            if (ReadNext(mayeof: true))
                throw new CubeUriException("E2756-08: CUBE expected EOF found " + Current.Quote() + ".");

        }

        /// <summary>
        /// The default callbacks do nothing, so a subclass overrides only the matches it needs.
        /// </summary>
        protected virtual void OnMatchHostName(string hostname) { }

        protected virtual void OnMatchIPAddress(IPAddress ip)
        {
        }

        protected virtual void OnMatchPort(int port) { }

        protected virtual void OnMatchContingent(string contingent)
        {
        }

        protected virtual void OnMatchLogicalAddress(byte[] lna)
        {
        }

        protected virtual void OnMatchServiceIdentifier(string argument)
        {
        }

        /// <summary>
        /// Collects every remaining non-empty part and joins them with ":". Empty parts are
        /// dropped, so "a::b" becomes "a:b".
        /// </summary>
        private string ReadServiceIdentifier()
        {
            var work = new List<string>();

            while (!AtEof)
            {
                // The final call finds no more parts and sets AtEof, which ends the loop.
                if (ReadNext(mayeof: true))
                    work.Add(Current);
            }

            return work.ToSeparatorList(":");
        }

        private IEnumerator<string> _it;
    }
}

/*
 * Second layer of the client state machine. It stores the requested name, service name and device
 * id, and it answers authentication-data requests according to the current state. It also supplies
 * the colon-separated URI decoders that the password and activation layers use. Both event
 * handlers check State, then act or throw, and in a finally block they complete their event with
 * the caught exception or with null. Initial is the only state that accepts a name, and the first
 * authentication-data request moves Initial to HostingPossible.
 */
using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Extensions;
using QUASADEX.Interfaces.Converter;
using QUASADEX.StereoTypes;
using Common;
using Communication.Server.DIGID.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient02AuthenticationData : DigitalIdentityClient01State
    {
        // our members

        private string _requestedname;
        /// <summary>
        /// Set together with the requested name, only while in Initial; the session layer reads it
        /// when it builds the pairing command.
        /// </summary>
        private string _servicename;
        private string _devicecid;

        // properties

        public override string RequestedName => _requestedname;
        public string ServiceName => _servicename;
        public string DeviceCID => _devicecid;

        // initialization

        protected DigitalIdentityClient02AuthenticationData(IExecutionTarget target) : base(target)
        {
            return;
        }

        // event processing

        protected override void ProcessSetRequestNamed(DigitalIdentityClient00Abstract.SetRequestedNameEvent e)
        {
            Exception error = null;

            try
            {
                // perform actions based on state

                if (State is DigitalIdentityClient00Abstract.Initial)
                {
                    // The three values are stored only from Initial, so once the machine leaves
                    // Initial, the name used for login, activation and binding cannot change.
                    _requestedname = ValidateRequestedNameStatically(e.RequestedName);
                    _servicename = e.ServiceName;
                    _devicecid = e.DeviceCID;

                    // remain in current state

                    Trace(ShowVerbose, "M4665-11: @ProcessSetRequestNamed:", ObjectDebugFormatter.ToDebugString(new
                    {
                        RequestedName,
                        ServiceName,
                        DeviceCID,
                    }));
                }
                else
                {
                    // Any later state rejects the name; the exception is caught below and handed
                    // to the event instead of propagating to the caller.
                    throw new InvalidOperationException("E2111-01: cannot set requested name in state [" + State + "].");
                }
                return;
            }
            catch(Exception x)
            {
                error = x;
                return;
            }
            finally
            {
                // Runs on success, on the handled error and after both early returns, so the
                // waiter is always released, with error null on success.
                e.Complete(error);
            }
        }

        protected override void ProcessAuthenticationData(DigitalIdentityClient00Abstract.AuthenticationDataEvent e)
        {
            Exception error = null;

            try
            {
                // perform actions based on state

                if (State is DigitalIdentityClient00Abstract.Initial)
                {
                    // First request in Initial: no input may be supplied, the client is told that
                    // activation codes are supported, and the machine moves to HostingPossible so
                    // later requests take the next branch.
                    ValidateRequestedNameHosting();
                    ValidateNoInput(e);

                    AddUserIndication(new CredentialActivationCodeSupportedIndication());

                    SetState(new DigitalIdentityClient00Abstract.HostingPossible());
                }
                else if (State is DigitalIdentityClient00Abstract.HostingPossible)
                {
                    // Repeated requests in HostingPossible only check that no input is attached.
                    ValidateNoInput(e);
                }
                else if (State is DigitalIdentityClient00Abstract.ChallengeRequested p)
                {
                    ValidateNoInput(e);

                    // After a commitment, the challenge held by ChallengeRequested is returned as
                    // the request's output.
                    e.Output = p.Challenge;
                }
                else if (!(State is DigitalIdentityClient00Abstract.ActivationRequested) &&
                         !(State is DigitalIdentityClient00Abstract.AccountNotAvailable) &&
                         !(State is DigitalIdentityClient00Abstract.BindToAccount))
                {
                    // Reached for every state other than the three listed; only Accepted is
                    // allowed here, and every other remaining state throws.
                    if (State is DigitalIdentityClient00Abstract.Accepted aa)
                    {
                        ValidateNoInput(e);
                    }
                    else
                    {
                        throw new InvalidOperationException("E2109-16: cannot in state [" + State + "].");
                    }
                }
                else
                {
                    // ActivationRequested, AccountNotAvailable and BindToAccount accept a request
                    // with no input and return nothing.
                    ValidateNoInput(e);
                }
                return;
            }
            catch(Exception x)
            {
                // Unlike ProcessSetRequestNamed, this handler also reports its failures before
                // handing them back through the event.
                ReportError(x);

                error = x;
                return;
            }
            finally
            {
                e?.Complete(error);
            }
        }

        // helpers

        protected void DecodeURI(object argument, Action<string[]> partshandler)
        {
            // A string is split on every ':' with empty segments kept, and the loop comes round
            // once more to pass the array on; an array goes straight to the handler. For "a::b"
            // the handler sees three parts, the middle one empty.
            while (true)
            {
                if (argument is string ss)
                {
                    argument = ss.Split(new[] { ':', }, StringSplitOptions.None);
                }
                else if (argument is string[] pp)
                {
                    partshandler(pp);
                    break;
                }
                else
                {
                    // Any other type, including null, ends decoding with an ArgumentException.
                    throw new ArgumentException("E2112-11: argument [" + argument + "] is not supported.");
                }
            }
        }

        /// <summary>
        /// Parts 0 to 2 are skipped as a header. Parts 3 to 6 form the point, of which
        /// DecodePointFromParts reads parts 5 and 6 as X and Y, and part 7 is the scalar. For
        /// "h0:h1:h2:ecc:c256:0xX:0xY:0xS", r becomes 0x04 followed by X and Y, and s becomes S.
        /// </summary>
        protected void DecodePasswordVerifier(object argument, out byte[] r, out byte[] s)
        {
            while (true)
            {
                if (argument is string x)
                {
                    argument = x.Split(new[] { ':', }, StringSplitOptions.None);
                    // Goes round again so the freshly split array reaches the branch below.
                    continue;
                }

                if (argument is string[] a)
                {
                    var parts = a as IEnumerable<string>;

                    r = DecodePointFromParts(parts.Skip(3));
                    // With fewer than eight parts, First throws InvalidOperationException.
                    s = DecodeFieldElement(parts.Skip(7).First());

                    break;
                }

                throw new ArgumentException("E2110-14: argument [" + argument + "] is not supported.");
            }
            return;
        }

        protected byte[] DecodeFieldElement(string argument)
        {
            // Normalizes the value to exactly 32 bytes: a shorter value gets zero bytes in front,
            // so 30 parsed bytes become 2 zeros followed by those 30.
            byte[] r = new BinaryParser().Parse(argument);
            if (r.Length < 32)
            {
                r = new byte[32 - r.Length].Concat(r);

                return r;
            }
            if (r.Length > 32)
            {
                // Values longer than 32 bytes are rejected rather than truncated.
                throw new ArgumentException("E2111-06: bad numeric argument" + ", expected at most " + 32 + " bytes.");
            }
            return r;
        }

        protected byte[] DecodePointFromURI(string argument)
        {
            // Splits a full point URI such as "ecc:c256:0xX:0xY", so parts 2 and 3 are the
            // coordinates.
            return DecodePointFromParts(argument.Split(new[] { ':', }, StringSplitOptions.None));
        }

        protected byte[] DecodePointFromParts(IEnumerable<string> parts)
        {
            // Builds 0x04 followed by the two 32-byte elements, the uncompressed elliptic-curve
            // point layout, 65 bytes in total; parts 0 and 1 are skipped.
            byte[] b = new byte[] { 0x04, }.Concat(DecodeFieldElement(parts.Skip(2).First()), DecodeFieldElement(parts.Skip(3).First()));

            return b;
        }

        // helpers - private

        private void ValidateNoInput(DigitalIdentityClient00Abstract.AuthenticationDataEvent e)
        {
            // Authentication-data requests carry no input in any state handled here, so a non-null
            // Input is rejected.
            if (e.Input != null)
            {
                throw new ArgumentException("E2109-35: cannot process authentication data in state [" + State + "].");
            }
        }

        private string ValidateRequestedNameStatically(string name)
        {
            return name;
        }

        private void ValidateRequestedNameHosting()
        {
        }
    }
}

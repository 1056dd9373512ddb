/*
 * Encodes and decodes group membership certificates as BER. The layout is a header sequence
 * (version 1, group URI, assertions) followed by a sequence of signatures made over that header's
 * encoded bytes. Encoding validates the URI and user names, signs the header bytes for any
 * signature lacking VerifyData, then writes every signature. Decoding walks each level with a
 * small state counter that rejects missing or extra elements, keeps the header's raw bytes, and
 * then checks each signature against them. Signers are obtained only through the abstract
 * ResolveSigner, both for signing and for verifying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using Serialization.BER;
using Common;
using Common.X509;

using Security.P4536.Data;

namespace Security.P4536
{
    public abstract class GroupCertificateSerializerBase
    {
        /// <summary>
        /// Context-specific constructed tag number 1; DecodeAssertion compares an element's tag
        /// against it to recognise the optional subgroup wrapper ahead of the user name.
        /// </summary>
        static public Tag CustomTag1
            = new X690Tag(TagClass.ContextSpecific, true, 1);

        /// <summary>
        /// Maps a signer reference to its certificate; a null return counts as unresolved, which
        /// aborts encoding but only marks a decoded signature as not valid.
        /// </summary>
        protected abstract X509Certificate2 ResolveSigner(GroupSignerReference signer);
        
        protected void Warning(bool condition, string message, params object[] data)
        { 
            if (condition)
                Log.CreateWarning().WithHeader(message)
                        .WithData(data).Submit();
        }

        public byte[] EncodeGMC(GroupCertificateData argument)
        {
            // Assertions and Signatures must be non-null for the Select and foreach below; an
            // empty assertion list yields an empty body sequence.
            var body = BERNode.CreateSequence(
                argument.Assertions.Select(EncodeAssertion).ToArray());
            var header = BERNode.CreateSequence(new[] {
                    BERNode.CreateSignedInteger(1),
                    BERNode.CreateUTF8String(
                            ValidateGroupURI(argument.GroupURI)),
                    body
                });
            // The signed bytes are the full header encoding including its own tag and length, the
            // same span DecodeGMC recaptures from the first top-level element.
            var tobesigned = header.GetOuterBytes();

            // Signatures already carrying VerifyData are written as they are; the rest are signed
            // here, all over the same header bytes, before the signature sequence is built.
            foreach (var signature in argument.Signatures)
                if (signature.VerifyData == null)
                    ComputeSignature(tobesigned, signature);
            
            var signatures = BERNode.CreateSequence(
                argument.Signatures.Select(
                        s => EncodeSignature(tobesigned, s))
                    .ToArray());

            var result = BERNode.CreateSequence(new BERNode[] {
                    header,
                    signatures
                });

            return result.GetOuterBytes();
        }

        public GroupCertificateData DecodeGMC(byte[] argument)
        {
            byte[]                  tobesigned = null;
            GroupCertificateData    result;
            BERNode                 node;
            // state names the expected top-level element: 1 body, 2 signatures, 0 done; a third
            // element throws E4536-23, and fewer than two leave state nonzero and throw E4536-24.
            int                     state = 1;

            result = new GroupCertificateData();
            node = BERNode.Parse(argument);
            foreach (var content in node.Nodes)
            switch (state)
            {
            case 1:
                DecodeBody(result, content);
                // These outer bytes match the layout EncodeGMC signed, so verification runs over
                // exactly the received header.
                tobesigned = content.GetOuterBytes();
                state = 2;
                break;
            case 2:
                // ToList forces the lazy DecodeSignatures, so a malformed signature element throws
                // here, before any signature is validated.
                result.Signatures = DecodeSignatures(content).ToList();
                state = 0;
                break;
            default:
                throw new ArgumentException(
                        "E4536-23: group certificate malformed.");
            }
            if (state != 0)
                throw new ArgumentException(
                        "E4536-24: group certificate malformed.");
            // Validation failures do not throw; each signature records IsValid and
            // ValidationError, so callers must inspect them rather than trust a normal return.
            foreach (var certsignature in result.Signatures)
                ValidateSignature(tobesigned, certsignature);
            return result;
        }

        private void DecodeBody(GroupCertificateData  result,
                BERNode container)
        {
            // Expects version, group URI, then the assertion sequence in that order; a fourth
            // element throws E4536-27.
            int state = 1;
            int version;

            foreach (var node in container.Nodes)
            switch (state)
            {
            case 1:
                version = node.GetInt32();
                state = 2;
                break;
            case 2:
                result.GroupURI = node.GetUTF8String();
                state = 3;
                break;
            case 3:
                result.Assertions = DecodeAssertions(node).ToList();
                state = 0;
                break;
            default:
                throw new ArgumentException(
                        "E4536-27: group certificate malformed.");
            }
        }

        private BERNode EncodeSignature(byte[] tobesigned,
                GroupCertificateSignature signature)
        {
            var list = new List<BERNode>();

            // User name and signature bytes come first, then optional [1] algorithm and [2] key
            // identifier, the order DecodeSignature requires.
            list.Add(BERNode.CreateUTF8String(signature.Signer.UserName));
            list.Add(BERNode.CreateOctetString(signature.VerifyData));
            if (signature.Algorithm != null)
                list.Add(BERNode.CreateContextSpecific(1,
                        BERNode.CreateUTF8String(signature.Algorithm)));
            if (signature.Signer.KeyIdentifier != null)
                list.Add(BERNode.CreateContextSpecific(2,
                        BERNode.CreateUTF8String(signature.Signer.KeyIdentifier)));
            return BERNode.CreateSequence(list.ToArray());
        }

        private GroupCertificateSignature DecodeSignature(BERNode container)
        {
            var state = 1;
            var result = new GroupCertificateSignature();

            foreach (var node in container.Nodes)
            switch (state)
            {
            case 1:
                result.Signer = new GroupSignerReference();
                result.Signer.UserName = node.GetUTF8String();
                // A default key identifier is the text after the first slash, e.g. "alice/ab12"
                // gives "ab12" and "alice" gives null; a later explicit [2] element overrides it.
                result.Signer.KeyIdentifier = result.Signer.UserName
                    .Split('/').Skip(1).FirstOrDefault();
                state = 2;
                break;
            case 2:
                // The octet string's content bytes are taken directly as the signature.
                result.VerifyData = node.Value;
                state = 0;
                break;
            default:
                // Reached only after both required elements, so anything further must be a tagged
                // extension; an unknown tag number throws E4536-29.
                switch (node.Tag.Number)
                {
                case 1:
                    result.Algorithm = node.Nodes[0].GetUTF8String();
                    break;
                case 2:
                    result.Signer.KeyIdentifier = node.Nodes[0].GetUTF8String();
                    break;
                default:
                    throw new ArgumentException(
                            "E4536-29: group certificate malformed, "
                            + "extension tag " + node.Tag.Number
                            + " was not supported.");
                }
                break;
            }
            // Fewer than the two required elements leave state nonzero.
            if (state != 0)
                throw new ArgumentException(
                        "E4536-30: group certificate malformed.");
            return result;
        }

        private IEnumerable<GroupCertificateSignature> DecodeSignatures(
                BERNode container)
        {
            foreach (var node in container.Nodes)
            {
                var signature = DecodeSignature(node);
                yield return signature;
            }
        }

        private void ValidateSignature(byte[] tobesigned,
                GroupCertificateSignature signature)
        {
            // Set before resolving, so an unresolved signer is still reported as attempted.
            signature.WasValidationAttempted = true;
            try
            {
                var resolved = ResolveSigner(signature.Signer);
                // Thrown inside the try so it is caught below and stored as ValidationError like
                // any verification failure.
                if (resolved == null)
                    throw new ApplicationException(
                            "E4538-03: group certificate signer "
                            + signature.Signer.UserName?.Quote() + " was not resolved.");
                signature.IsValid = CommonX509Methods.VerifyPKCS1Signature(
                    resolved, tobesigned, signature.VerifyData);
            }
            catch (Exception e)
            {
                Warning(true, "W4538-02: signature validation error: " + e.Message,
                        e);
                signature.ValidationError = e;
            }
            // After an exception IsValid keeps its earlier value, false for a freshly decoded
            // signature, so this second warning also fires.
            if (!signature.IsValid)
                Warning(true,
                        ("E4537-01: signature validation failed, ignored."));
        }

        private void ComputeSignature(byte[] tobesigned,
                GroupCertificateSignature signature)
        {
            var resolved = ResolveSigner(signature.Signer);
            // Unlike validation, an unresolved signer here propagates out of EncodeGMC.
            if (resolved == null)
                throw new ApplicationException(
                        "E4538-04: group certificate signer " 
                        + signature.Signer?.UserName.Quote() + " was not resolved.");
            signature.VerifyData = CommonX509Methods
                .ComputePKCS1Signature(resolved, tobesigned);
        }

        private BERNode EncodeAssertion(GroupCertificateAssertion assertion)
        {
            var list = new List<BERNode>();

            // When present, the subgroup is wrapped as context-specific [1] ahead of user name and
            // role.
            if (assertion.SubGroup != null)
                list.Add(BERNode.CreateContextSpecific(1,
                        BERNode.CreateUTF8String(assertion.SubGroup)));
            list.Add(BERNode.CreateUTF8String(
                    ValidateUserName(assertion.UserName)));
            list.Add(BERNode.CreateUTF8String(assertion.Role));
            return BERNode.CreateSequence(list.ToArray());
        }

        private IEnumerable<GroupCertificateAssertion> DecodeAssertions(
                BERNode container)
        {
            foreach (var node in container.Nodes)
                yield return DecodeAssertion(node);
        }

        private GroupCertificateAssertion DecodeAssertion(BERNode container)
        {
            int  state = 1;
            var  result = new GroupCertificateAssertion();

            foreach (var node in container.Nodes)
            { 
            // Setting handled to false reruns the switch on the same node with the advanced state,
            // so the optional subgroup can be absent without consuming an element.
            bool handled;
            do
            {
            handled = true;
            switch (state)
            {
            case 1:
                if ((GenericTag)node.Tag == (GenericTag)GroupCertificateSerializerBase.CustomTag1)
                {
                    result.SubGroup = node.Nodes[0].GetUTF8String();
                    state = 2;
                }
                else
                {
                    // For a two-element assertion [user, role], the first node is not tag [1], so
                    // state moves to 2 and the same node is then read as the user name.
                    state = 2;
                    handled = false;
                }
                break;
            case 2:
                result.UserName = node.GetUTF8String();
                state = 3;
                break;
            case 3:
                result.Role = node.GetUTF8String();
                state = 0;
                break;
            // Any element after the role is rejected.
            case 0:
                throw new ArgumentException(
                        "E4536-25: group certificate malformed.");
            }
            } while (!handled);
            }
            // Too few elements, e.g. a lone subgroup leaving state at 2, throw E4536-26.
            if (state != 0)
                throw new ArgumentException(
                        "E4536-26: group certificate malformed.");
            return result;
        }

        /// <summary>
        /// Applied on encoding only; this base rejects just null or empty names, and subclasses may
        /// override with stricter rules.
        /// </summary>
        protected virtual string ValidateUserName(string argument)
        {
            if (string.IsNullOrEmpty(argument))
                throw new ArgumentException(
                        "E4536-18: missing or malformed username.");
            return argument;
        }

        protected virtual string ValidateGroupURI(string argument)
        {
            Uri     meh;
            
            // The value must parse as an absolute URI, so a relative string such as "group1"
            // fails; on success the original string is returned unchanged.
            if (!Uri.TryCreate(argument, UriKind.Absolute, out meh))
                throw new ArgumentException(
                        "E4537-14: missing or malformed group-uri.");
            return argument;
        }
    }

}

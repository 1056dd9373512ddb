/*
 * Builds an encoded group certificate for one group URI through chained WithMember and WithSigner
 * calls. Reading EncodedCertificate first builds the certificate data, which copies the member
 * assertions and one signer reference per signer, and then encodes it with a
 * GroupCertificateSerializer. The serializer gets ResolveSigner, so it looks signers up by user
 * name in this factory's signer map. Both results are cached on first read, so members or signers
 * added afterwards are not reflected.
 */
using DORLERIA.Publications.Data;
using Security;
using Security.Context;
using Security.P4536.Data;
using Serialization.BER;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Security.Groups
{
    public class GroupCertificateFactory
    {
        readonly System.Lazy<byte[]> _encodedcertificate;
        readonly System.Lazy<GroupCertificateData> _certificatedata;
        readonly Dictionary<string, ISecurityContext> _signers;
        readonly Dictionary<string, GroupCertificateAssertion> _members;

        public byte[] EncodedCertificate => _encodedcertificate.Value;
        protected GroupCertificateData CertificateData => _certificatedata.Value;
        public string GroupURI { get; }
        protected ICertificateResolver Resolver { get; }

        public GroupCertificateFactory(string groupuri, ICertificateResolver resolver)
        {
            GroupURI = groupuri;
            // Deferred so that members and signers can be added before anything is built.
            _encodedcertificate = new Lazy<byte[]>(ValidateEncodedCertificate);
            _certificatedata = new Lazy<GroupCertificateData>(ValidateCertificateData);
            _members = new Dictionary<string, GroupCertificateAssertion>();
            _signers = new Dictionary<string, ISecurityContext>();
        }

        public GroupCertificateFactory WithMember(string username, SharingRole role)
        {
            var assertion = new GroupCertificateAssertion();
            assertion.UserName = username;
            // The role is stored as its enum member name, not as a number.
            assertion.Role = role.ToString();
            // Add throws on a repeated user name, so each member can be added only once.
            _members.Add(username, assertion);
            return this;
        }

        public GroupCertificateFactory WithSigner(ISecurityContext signer)
        {
            // The indexer overwrites, so a later signer with the same UserName replaces the
            // earlier one.
            _signers[signer.UserName] = signer;
            return this;
        }

        GroupCertificateData ValidateCertificateData()
        {
            var data = new GroupCertificateData();
            data.GroupURI = GroupURI;
            // Assertion order follows the dictionary's enumeration order.
            data.Assertions = _members.Values.ToList();
            data.Signatures = _signers
                .Select(s => PrepareSignature(s.Value))
                .ToList();

            return data;
        }

        byte[] ValidateEncodedCertificate()
        {
            var serializer = new GroupCertificateSerializer(ResolveSigner);
            return serializer.EncodeGMC(CertificateData);
        }

        GroupCertificateSignature PrepareSignature(ISecurityContext s)
        {
            var signature = new GroupCertificateSignature();
            // Only the signer reference from the security context is set on the signature here.
            signature.Signer = s.GetGroupSignerReference();

            return signature;
        }

        ISecurityContext ResolveSigner(string username)
        {
            ISecurityContext signer;
            // An unknown user name leaves signer null, so the serializer receives null.
            _signers.TryGetValue(username, out signer);
            return signer;
        }

        /// <summary>
        /// Builds a BER sequence holding the group URI followed by the member sequence.
        /// </summary>
        BERNode PopulateBody()
            => BERNode.CreateSequence(
                BERNode.CreateUTF8String(GroupURI),
                PopulateMembers()
            );

        /// <summary>
        /// Each member becomes a pair of UTF-8 strings: the user name key and the assertion's
        /// ToString text.
        /// </summary>
        BERNode PopulateMembers()
            => BERNode.CreateSequence(
                _members.Select(m =>
                    BERNode.CreateSequence(
                        BERNode.CreateUTF8String(m.Key),
                        BERNode.CreateUTF8String(m.Value.ToString()))
                ).ToArray()
            );


        /// <summary>
        /// Emits one inner sequence per signer, holding only the signer's user name.
        /// </summary>
        BERNode PopulateSignatures(byte[] tbs)
            => BERNode.CreateSequence(
                _signers.Select(s =>
                    BERNode.CreateSequence(
                        BERNode.CreateUTF8String(s.Value.UserName)
                    )
                ).ToArray()
            );
    }
}

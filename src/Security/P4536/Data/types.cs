using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Security.P4536.Data
{
    /** Holds the result of quorum signing, in order to generate signing
     ** material to publish.
     **/
    public class GroupQuorumData
    {
        /** The URI identifying this group.
         **/
        public string                                   GroupURI;

        /** The anchor key that is referred to in the SKMS tree.
         **/
        public byte[]                                   RefersToAnchorKey;

        /** Those users that are owners as identified by UserName.
         **/
        public List<string>                             OwnerUserNames;
    }

    /** Holds the result of group certificate validation, including group
     ** membership, and a detailed status of the validation.
     **/
    public class GroupCertificateStatus
    {
        /** The user name being validated.
         **/
        public string                   UserName;

        /** The roles associated with the user, and where they are in the
         ** hierarchy.
         **/
        public string[]                 Roles;

        /** The full set of GM Certificate data as proposed.
         **/
        public GroupCertificateData     Data;

        /** The time as UTF time the certificate purports to be created.
         **/
        public DateTime                 PublicationTime;
    }

    /** Represents the certificate main data, composed of one or more
     ** assertions, as well as a set of signatures made over these
     ** assertions.
     **/
    public class GroupCertificateData
    {
        /** The GroupURI that is currently being asserted.
         **/
        public string                           GroupURI;
        
        /** One or more assertions bind UserName and Role.
         **/
        public List<GroupCertificateAssertion>  Assertions;

        /** A set of signatures computed over the data.
         **/
        public List<GroupCertificateSignature>  Signatures;
    }

    /** Holds a single assertion about roles within the group.
     **/
    public class GroupCertificateAssertion
    {
        /** An optional subgroup name.  
         **/
        public string       SubGroup;

        /** The user name mapped to this group.
         **/
        public string       UserName;

        /** The asserted role.
         **/
        public string       Role;
    }

    /** Holds a signature over the certificate main data.
     **/
    public class GroupCertificateSignature
    {
        /** References the signer.
         **/
        public GroupSignerReference Signer;
        
        /** Identifies the algorithm used to compute the signature,
         ** according the JSON Web Signatures method.
         **
         ** See [RFC 7518](https://tools.ietf.org/html/rfc7518#section-3).
         **/
        public string               Algorithm;
        
        /** Actual signature.
         **/
        public byte[]               VerifyData;

        /** Whether this signature has been validated as authentic.
         **/
        public bool                 IsValid;

        /** Any error produced when trying to validate this signature.
         **/
        public Exception            ValidationError;

        /** If this signature attempted to be validated.
         **/
        public bool                 WasValidationAttempted;
    }

    /** Identifies a signer for a signature object.
     **/
    public class GroupSignerReference
    {
        /** The member of the group that signed at the time, optionally
         ** identifying the certificate that was used to sign.
         **
         ** The membership certificate attempting to identify a signer SHOULD contain:
         **
         **  - the GroupURI it refers to
         **  - the member UserName within that group
         **  - the certificate identifier of the particular membership certificate used
         **
         ** If the certificate identifier is not available it's acceptable
         ** to just identify the group and member, for use cases requiring
         ** quorum, however the relying party then has to "guess" which
         ** membership certifcate of this member was used at the time.
         **/
        public string               UserName;

        /** The KeyIdentifier for an RSA key, normally found inside the
         ** certificate extension 
         ** [{2.5.29.14 subjectKeyIdentifier}](https://tools.ietf.org/html/rfc5280#section-4.2.1.2)
         **
         ** - RSA key hash must be computed by the SHA1 hash of the subjectPublicKey BIT STRING
         **/
        public string               KeyIdentifier;
    }
}

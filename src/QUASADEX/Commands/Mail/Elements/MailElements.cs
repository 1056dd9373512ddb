/*
 * Defines mail elements carried inside publications: attachment descriptors, message identifiers
 * and references, incoming origin data, participant roles and relay settings. Participants share
 * one Specifier field and differ only by concrete type and serialization tag, so the role of an
 * address is read from the class, not from a flag. Each ToString prints the type name and one key
 * value in parentheses. The relay settings element is filled from its own grammar through private
 * methods that set the relay method or add service locators.
 */
using System;
using System.Collections.Generic;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Attributes.HTML;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands;

using QUASADEX.StereoTypes.Mail;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Mail.Elements
{
    /// <summary>
    /// Correlates a binary content file name and its type to a MIME attachment
    /// </summary>
    public class MailAttachmentDescriptor : PublicationElement
    {
        /// <summary>
        /// FileName is the only value ToString shows. ContentType and Content are untyped and are
        /// not checked here.
        /// </summary>
        public String FileName;
        public Object ContentType;
        public Object Content;

        public override string ToString()
        {
            return this.GetType().Name + "(" + this.FileName + ")";
        }
    }

    /// <summary>
    /// A correlator to preserve the original message key and the client originating the message
    /// </summary>
    [HtmlConverter("MailRecipientToHtmlConverter")]
    [SerializationSyntax(0x85 )] // 133
    [SyntaxSpecificationAttribute(@"
        general-string . Key = $ .
    ")]
    public class MailMessageIdentifier : PublicationElement
    {
        /// <summary>
        /// Key has a private setter, so outside code can set it only through the constructor, and
        /// the parameterless constructor leaves it null.
        /// </summary>
        [SerializationSyntax(1)]
        public String Key { get; private set; }

        [SerializationSyntax(2)]
        public String Origin { get; set; }

        public MailMessageIdentifier()
        {
        }

        /// <summary>
        /// Origin is optional and stays null when omitted. Because ToString shows only Key, two
        /// identifiers that differ only by Origin print the same.
        /// </summary>
        public MailMessageIdentifier( String key , String origin = null )
        {
            this.Key    = key;
            this.Origin = origin;
        }

        public override string ToString()
        {
            return this.GetType().Name + "(" + this.Key + ")";
        }
    }

    /// <summary>
    /// A reference to another message by one or more identifiers
    /// </summary>
    public class MailMessageReferenceElement : PublicationElement
    {
        public String Kind;
        /// <summary>
        /// Values exists before any constructor body runs, so the constructors append to it. The
        /// single-value form adds one entry even when that value is null, while the sequence form
        /// throws if the sequence itself is null.
        /// </summary>
        public List<String> Values = new List<string>();

        public MailMessageReferenceElement()
        {
        }

        public MailMessageReferenceElement( String kind , String value )
        {
            this.Kind   = kind;
            this.Values.Add(value);
        }

        public MailMessageReferenceElement(String kind, IEnumerable<String> value )
        {
            this.Kind = kind;
            this.Values.AddRange(value);
        }

        public override string ToString()
        {
            return this.GetType().Name + "(" + this.Kind + ")";
        }
    }

    /// <summary>
    /// Specifies information about the incoming relay port that accepted the message
    /// </summary>
    public class MailOriginElement
    {
        public Boolean                      IsRelayAllowed;
        public Boolean                      IsExchangeAllowed;
        public Object                       Context;
        public ServiceSpecifier             Service;
        public NetworkEndPointDescriptor    EndPoint;

        /// <summary>
        /// The null-conditional call means a null Context prints MailOriginElement() instead of
        /// throwing.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name + "(" + this.Context?.ToString() + ")";
        }
    }

    /// <summary>
    /// Superclass of all mail participants
    /// </summary>
    [HtmlConverter("MailRecipientToHtmlConverter")]
    public abstract class MailParticipantElement : PublicationElement
    {
        /// <summary>
        /// The role subclasses below add nothing but their type and tag. ToString nests the
        /// specifier's own form, for example MailSenderElement(SmtpMailRecipientSpecifier(x)), or
        /// prints empty parentheses when Specifier is null.
        /// </summary>
        [SerializationSyntax(1)]
        public MailRecipientSpecifier Specifier;

        public override string ToString()
        {
            return this.GetType().Name + "(" + this.Specifier?.ToString() + ")";
        }
    }

    /// <summary>
    /// A mail primary addressee recipient
    /// </summary>
    [SerializationSyntax(0xEF)] // 239
    public class MailRecipientElement : MailParticipantElement
    {
    }

    /// <summary>
    /// A sender of a message
    /// </summary>
    [SerializationSyntax(0xF0)] // 240
    public class MailSenderElement : MailParticipantElement
    {
    }

    /// <summary>
    /// A carbon-copy recipient
    /// </summary>
    [SerializationSyntax(0xF1)] // 241
    public class MailCcElement : MailParticipantElement
    {
    }

   /// <summary>
    /// Provides relay routing information for an intermediate router
    /// or mail exchanger
    /// </summary>
    [HtmlConverter("MailRecipientToHtmlConverter")]
    [SerializationSyntax(0xF5)] // 245
    [SyntaxSpecificationAttribute(@"
        {
            INTERNET . SetInternet() .
        |
            CUBE . SetCube() .
        |
            SERVICE ServiceLocator . AddServiceLocator($) .
        |
            CREDENTIAL 
            (
                ICommandWithCredentialResult . Credential = $ .
            |
                identifier-with-suffix . Credential = Translate($) .
            )
        }
    ")]
    public class MailRelaySettingsElement : PublicationElement
    {
        /// <summary>
        /// INTERNET and CUBE each replace PrimaryMethod rather than combine with it, so when both
        /// clauses appear, the one applied last decides the value.
        /// </summary>
        [SerializationSyntax(1)]
        public MailRelayMethodStereoType        PrimaryMethod;

        /// <summary>
        /// The list is created with the element so that each SERVICE clause can append one locator,
        /// in order, without a null check.
        /// </summary>
        [SerializationSyntax(2)]
        public List<ServiceLocator>             ServiceLocators = new List<ServiceLocator>();

        [SerializationSyntax(3)]
        public Object                           Credential;

        [SerializationSyntax(4)]
        public MailRelaySettingsOrigin          Origin;

        public override string ToString()
        {
            // A null PrimaryMethod adds empty text before the comma.
            return this.GetType().Name + "(" + this.PrimaryMethod?.ToString() + ", " + this.Origin.ToString() + ")";
        }

		/// <summary>
		/// These are the targets of the grammar's SERVICE, INTERNET and CUBE actions. Each setter
		/// creates a new stereotype object, so no instance is shared between elements.
		/// </summary>
		void AddServiceLocator( ServiceLocator a)
		{
			this.ServiceLocators.Add(a);
		}

		void SetInternet()
		{
			this.PrimaryMethod = new InternetMailRelayMethodStereoType();
		}

		void SetCube()
		{
			this.PrimaryMethod = new CubeMailRelayMethodStereoType();
		}
    }

}

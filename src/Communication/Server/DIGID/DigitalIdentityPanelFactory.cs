/*
 * Builds small HTML fragments that describe a host, principal or identity reference for display.
 * Each method writes nested div elements with fixed class names through an XmlWriter into a
 * StringBuilder and wraps the text in an HtmlContentSpecifier. The methods are static and share no
 * state. They differ only in which texts fill the header and description divs; two of them use
 * fixed brace-delimited texts instead of values from an argument.
 */
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using System;
using System.Text;
using System.Xml;

namespace Communication.Server.DIGID
{
    /// <summary>
    /// Provides a utility encapsulation of the logic needed to provide information-bearing
    /// syntax for use in mobile apps and other tools performing settings presentations in
    /// contextually aligned situations. 
    /// </summary>
    internal class DigitalIdentityPanelFactory
    {
        /// <summary>
        /// Builds the host display specifier that will be used to display
        /// information about a host identity used for authentication.
        /// </summary>
        /// <param name="domain">The domain providing the profile.</param>
        /// <returns>The display specifier.</returns>
        public static HtmlContentSpecifier BuildDefaultHostDisplay(IDomainHandle domain)
        {
            StringBuilder sb = new StringBuilder();

            // The declaration is omitted so the result is a bare fragment that can be embedded in
            // a page; the default Document conformance still needs the single outer div as root.
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true})) {
				// For a domain named "alpha" the result is a DefaultHostDisplay div holding a
				// header div with "alpha" and a description div with the brace text.
				w.WriteStartElement("div");
				w.WriteAttributeString("class", "DefaultHostDisplay");

				w.WriteStartElement("div");
				w.WriteAttributeString("class", "DigitalIdentityHeader");
				// WriteString escapes markup characters, so a name containing < or & shows as text
				// instead of becoming markup; a null domain throws here.
				w.WriteString(domain.Name);
				w.WriteEndElement();

				w.WriteStartElement("div");
                w.WriteAttributeString("class", "DigitalIdentityDescription");
                // The brace text is written verbatim and is not looked up here.
                w.WriteString("{DIGID.R.License.PrivateDomain}");
                w.WriteEndElement();

                w.WriteEndElement();
            }
            // The string is taken after the using block, because disposing the writer flushes its
            // buffered output into sb; read inside the block, it could come back short.
            return new HtmlContentSpecifier(sb.ToString());
        }

        /// <summary>
        /// Builds the host display, which is an specifier containing
        /// user-interface content for the current identity.
        /// </summary>
        /// <returns>The display specifier.</returns>
        public static Object BuildLocalHostDisplay()
        {
            StringBuilder sb = new StringBuilder();

            using (var w = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("div");
                // Two class names in one attribute, so rules for DefaultHostDisplay apply here as
                // well as any for LocalHostDisplay.
                w.WriteAttributeString("class", "DefaultHostDisplay LocalHostDisplay");

                w.WriteStartElement("div");
                w.WriteAttributeString("class", "DigitalIdentityHeader");
                w.WriteString("{DIGID.R.Identity.LocalComputer.Header}");
                w.WriteEndElement();

                w.WriteStartElement("div");
                w.WriteAttributeString("class", "DigitalIdentityDescription");
                w.WriteString("{DIGID.R.Identity.LocalComputer.Description}");
                w.WriteEndElement();

                w.WriteEndElement();
            }

            return new HtmlContentSpecifier(sb.ToString());
        }

        public static Object BuildPrincipalDisplay(IPrincipalHandle principal)
        {
            StringBuilder sb = new StringBuilder();

            using (var w = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("div");
                w.WriteAttributeString("class", "PairingAcceptorDisplay");

                // Only null picks the fallback; an empty display name still takes this branch and
                // yields an empty header above the qualified name.
                if(principal.DisplayName != null)
                {
                    w.WriteStartElement("div");
                    w.WriteAttributeString("class", "DigitalIdentityHeader");
                    w.WriteString(principal.DisplayName);
                    w.WriteEndElement();

                    w.WriteStartElement("div");
                    w.WriteAttributeString("class", "DigitalIdentityDescription");
                    w.WriteString(principal.QualifiedName);
                    w.WriteEndElement();

                }
                else
                {
					// Without a display name the qualified name moves up into the header and no
					// description div is written, giving a PairingAcceptorDisplay div with just
					// one header div inside.
					w.WriteStartElement("div");
					w.WriteAttributeString("class", "DigitalIdentityHeader");
					w.WriteString(principal.QualifiedName);
					w.WriteEndElement();
				}

                w.WriteEndElement();
            }

            return new HtmlContentSpecifier(sb.ToString());
        }

        public static Object BuildIdentityReferenceDisplay(IIdentityReference reference)
        {
            StringBuilder sb = new StringBuilder();

            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("div");
                w.WriteAttributeString("class", "PairingAcceptorDisplay");

                // A reference supplies only its qualified name, so this gives the same layout as
                // the principal fallback, under the same outer class.
                w.WriteStartElement("div");
                w.WriteAttributeString("class", "DigitalIdentityHeader");
                w.WriteString(reference.QualifiedName);
                w.WriteEndElement();

                w.WriteEndElement();
            }

            return new HtmlContentSpecifier(sb.ToString());
        }
    }
}

/*
 * Holds a private static array of ECIC component types: the certificate interface and its
 * extensions, the certificate class, a factory and the certificate authority. The array is filled
 * once, when the type is first initialized.
 */
using System;
using Security.Configuration.Components;
using Security.Configuration;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Extensions;
using Security.ECIC.Elements;
using Security.ECIC.State;
using Security.ECIC;
using Security.Authorities;

namespace Security.Configuration.Components
{
	internal class SECURITY_ECIC_ComponentTypeSet
	{

        private static readonly Type[] _types = {
			typeof(IECICertificate),
            typeof(IECICertificateExtensions),
            typeof(ECICertificate2),
            typeof(CertificateFactory),
            typeof(CertificateAuthority)
		};
	}
}

/*
 * Maps a URI to a network endpoint descriptor by its scheme: web schemes keep the full URL, cube
 * URIs go to the cube converter, and smtp URIs are resolved to an IP endpoint.
 */
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using System;
using System.Linq;

namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// The URI to endpoint conversion rule.
    /// </summary>
    public class UriToEndPointConversionRule : ARConversionRule<Uri, NetworkEndPointDescriptor>
    {
		#region methods
		protected override NetworkEndPointDescriptor OnApplyAR(IExecutionContext ec, Uri argument)
		{
			NetworkEndPointDescriptor descriptor;

			// Uri.Scheme is lower-case, so matching is case-insensitive in effect; any other
			// scheme throws ConversionException.
			switch (argument.Scheme)
			{
			case "http":
			case "https": descriptor = new QUASADEX.Commands.Network.UrlEndPointDescriptor() { URL = argument.ToString() }; break;
			case "cube": descriptor = CommonConverters.CubeConverter.ParseToCubeNetworkEndPoint(argument.ToString()); break;
			case "smtp": descriptor = ConvertSmtpUri(argument.ToString()); break;
			default: throw new ConversionException("E3093-04: URI scheme " + argument.Scheme.Quote() + " was not converted into a network-endpoint.");
			}

			return descriptor;
		}

		NetworkEndPointDescriptor ConvertSmtpUri(string argument)
		{
			// Substring(5) removes the leading "smtp:" and the rest goes to the network converter
			// with 25 as the default port; only the first endpoint it yields is used, and none
			// throws.
			System.Net.IPEndPoint ep = CommonConverters.NetworkConverter.ConvertToIPEndPoint(argument.Substring(5), 25, false).FirstOrDefault();

			if (ep == null)
			{
				throw new ArgumentException("E3093-05: endpoint argument " + argument.Quote() + " did not yield any IP endpoints.");
			}

			return new Commands.Network.Descriptors.SmtpEndPointDescriptor()
			{
				AddressOrHost = ep.Address.ToString(),
				Port = ep.Port,
			};
		}
		#endregion
	}
}

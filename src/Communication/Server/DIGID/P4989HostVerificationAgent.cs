using System.Net.Http;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;
using System;
using System.Threading.Tasks;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// <c>HostVerificationAgent</c> abstracts a service call.
	/// </summary>
	internal class P4989HostVerificationAgent
	{
		/// <summary>
		/// Gets or sets the service URL.
		/// </summary>
		/// <value>
		/// The service URL.
		/// </value>
		public Uri ServiceURL { get; set; }

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>
		/// The name of the file where the verification code may be found.
		/// </value>
		public string FileName { get; set; }
		
		/// <summary>
		/// Gets the default timeout for a transaction.
		/// </summary>
		public TimeSpan TransactionTimeout
		{
			get { return TimeSpan.FromSeconds(20.0); }
		}
		
		/// <summary>
		/// Reads the verification code from the website.
		/// </summary>
		public async Task<string> ReadVerificationCode()
		{
			// The request always goes out over plain http. The port is dropped only when it was
			// the default for the original scheme, so https on 443 becomes http on 80, while an
			// explicit 8443 is kept.
			var builder = new UriBuilder(this.ServiceURL);
			
			builder.Scheme = "http";
			if (this.ServiceURL.IsDefaultPort) builder.Port = -1;
			
			var url = builder.Uri;
			
			url = new Uri(url, this.FileName);
			
			var client = new HttpClient();
			
			try
			{
				client.Timeout = this.TransactionTimeout;
				
				var response = await client.GetAsync(url);

                response.EnsureSuccessStatusCode();

                string content = await response.Content.ReadAsStringAsync();

				return content;
			}
			catch (TaskCanceledException)
			{
				// HttpClient reports its timeout as TaskCanceledException. A non-success status
				// still surfaces as HttpRequestException.
				throw new ApplicationException("E5013-19: host "+url.ToString().Quote()+" verification timeout.");
			}
			finally
			{
				client.Dispose();
			}
		}
	}
}

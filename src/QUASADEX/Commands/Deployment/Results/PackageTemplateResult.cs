/*
 * Lists package templates by name and relative path; GetRecords returns Templates itself, null
 * until set.
 */
namespace QUASADEX.Commands.Deployment.Results
{
	using System;
	using System.Collections.Generic;

	public class PackageTemplateResult
	{
		public String Name;
		public String RelativePath;
	}

	public class PackageTemplateResultCollection : RecordSource<PackageTemplateResult>
	{
		public List<PackageTemplateResult> Templates;
		public override System.Collections.Generic.IEnumerable<object> GetRecords() => Templates;
	}
}

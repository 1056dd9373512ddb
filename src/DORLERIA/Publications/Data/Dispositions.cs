/*
 * Outcome codes for publication bindings and signature checks; default(T) of either enum is
 * Unspecified or Unvalidated, both 0.
 */
namespace DORLERIA.Publications.Data
{
	public enum PublicationBindingDisposition
	{
		Unspecified = 0,
		Attached = 1,
		Detached = 2,
		Published = 100,
		Found = 200,
		Generated = 600,
		Failed = 900,
	}

	public enum SignatureDisposition
	{
		Unvalidated = 0,
		Valid = 200,
		NotValid = 400,
		NotPresent = 404,
		Failed = 500,
	}
}

/*
 * Capture result record: key string, object state and an untyped implementation.
 */
namespace QUASADEX.Commands.Testing.Results
	{

	public class TestCaptureResult
		{
		public string Key;
		public ObjectState State;
		public object Implementation;
		}
	}

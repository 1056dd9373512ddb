/*
 * Plain data record of identifier, build, platform, machine, version, bitness, configuration and
 * label fields, with no behavior.
 */
using Common;

namespace QUASADEX.Commands.Testing.Results
	{

	public class ExaminationBindings
		{
		public BinaryIdentifier Identifier;
		public string BuildTag;
		public int Platform;
		public string MachineName;
		public string PlatformVersion;
		public string FrameworkVersion;
		public int Bitness;
		public string Configuration;
		public string Label;
		public string ProgramVersion;
		}
	}

/*
 * Manifest availability states, where Unknown is zero and so the default, and Error is nine.
 */
namespace DORLERIA.Repositories.Data {

	using DORLERIA.Streams.Data;
	using System.Diagnostics.CodeAnalysis;
	using DORLERIA.Streams.IO;

    public enum RepositoryManifestStatus {
        Unknown = 0,
        Available = 1, 
        Unavailable = 2,
        Error = 9
    }
}

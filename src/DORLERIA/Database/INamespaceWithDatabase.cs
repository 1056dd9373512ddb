using System.Data;
using DORLERIA.Namespaces;

namespace DORLERIA.Database {
	/// <summary>
	/// A namespace that can hand out its own database connection.
	/// </summary>
	public interface INamespaceWithDatabase: INamespace {
		IDbConnection GetConnection();

		/// <summary>
		/// The URI naming the collection of this namespace.
		/// </summary>
		string URI { get; }
	}
}

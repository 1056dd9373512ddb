/*
 * Creates a preference repository from the command's location. After WithNode, Execute returns a
 * DatabasePreferenceRepository over a database handle when the location is a database specifier,
 * and throws NotSupportedException for any other location. Each call builds a new repository,
 * returned as Object.
 */
using System;

using QUASADEX;
using QUASADEX.Commands.Database;
using QUASADEX.Operations;

using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Preferences;

namespace Communication.Server.DIGID.Operations {
	internal class PreferenceRepositoryCreateOperation : StandardOperation {
		protected PreferenceRepositoryCreateCommand Node { get; private set; }

		public PreferenceRepositoryCreateOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) {
		}

		public PreferenceRepositoryCreateOperation WithNode(PreferenceRepositoryCreateCommand node) {
			Node = node;
			return this;
		}

		public Object Execute() {
			var          result = null as Object;
			if (Node.Location is DatabaseSpecifier) {
				         result = new DatabasePreferenceRepository(DatabaseConverter.ConvertToDatabaseHandle(this.EC, Node.Location, false));
			} else {
				throw new NotSupportedException("E2984-24: DIGID prepo [" + Node.Location + "] was not supported.");
			}
			return result;
		}
	}
}

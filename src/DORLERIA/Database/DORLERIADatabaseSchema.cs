/*
 * Declares the database schema for this component. It sets the application name and schema
 * version, then registers named resources from this assembly with the SqlSchemaTemplate base. The
 * list gives plain names first and then the DORLERIA_P_ procedure names, among them
 * DORLERIA_P_CollectionRead, DORLERIA_P_CollectionBindings and DORLERIA_P_CollectionTraverse,
 * which DORLERIADatabaseReader prepares by name.
 */
using System;
using Common.Data;

namespace DORLERIA.Database
{
    public class DORLERIADatabaseSchema : SqlSchemaTemplate
    {
        public DORLERIADatabaseSchema()
        {
            this.ApplicationName = "DORLERIADatabaseSchema";
            this.Version = "1.0.5053.6";
            // Every procedure the reader prepares by name has to appear in this list; a name
            // changed on only one side breaks reading.
            this.AddResourceFiles(GetType().Assembly,
                "DORLERIA_USER",
                "DORLERIA_REPOSITORY",
                "DORLERIA_CONTENT",
                "DORLERIA_COLLECTION",
                "DORLERIA_CHANGE_SET",
                "DORLERIA_NAME",
                "DORLERIA_CHANGE",
                "DORLERIA_REPLICATION",
                "DORLERIA_STREAM_REPOSITORY",
                "DORLERIA_STREAM_LOCATOR",
                "DORLERIA_STREAM_BINDING",
                "DORLERIA_P_UserRegister",
                "DORLERIA_P_RepositoryRegister",
                "DORLERIA_P_CollectionRegister",
                "DORLERIA_P_CollectionTraverse",
                "DORLERIA_P_ContentRegister",
                "DORLERIA_P_StreamRegister",
                "DORLERIA_P_StreamBinding",
                "DORLERIA_P_ChangeSetWrite",
                "DORLERIA_P_ChangeSetRead",
                "DORLERIA_P_ChangeWrite",
                "DORLERIA_P_ChangeSetAggregate",
                "DORLERIA_P_CollectionDelete",
                "DORLERIA_P_CollectionRead",
                "DORLERIA_P_CollectionBindings",
                "DORLERIA_P_Repository_PUT",
                "DORLERIA_P_Repository_GET",
                "DORLERIA_P_StreamWrite",
                "DORLERIA_P_Replication_PULL",
                "DORLERIA_P_ReplicationQuery",
                "DORLERIA_P_ReplicationSetup",
                "DORLERIA_P_ReplicationReport",
                "DORLERIA_P_ReplicationControl"
            );
        }
    }
}

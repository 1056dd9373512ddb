-- A collection's replication to a repository (ReplicationSetup/Report/Query).
create table DORLERIA_REPLICATION (
    ReplicationID serial primary key,
    CollectionID integer not null references DORLERIA_COLLECTION(CollectionID),
    RepositoryID integer not null references DORLERIA_REPOSITORY(RepositoryID),
    CollectionManifest bytea null,
    ManifestKey bytea null,
    IsDisabled boolean not null default false,
    LastReplicatedRTS timestamp null,
    LastChangeRTS timestamp null,
    LastReceivedAT timestamp null,
    ErrorMessage text null,
    CreatedTime timestamp not null,
    ModifiedTime timestamp not null,
    unique (CollectionID, RepositoryID)
)

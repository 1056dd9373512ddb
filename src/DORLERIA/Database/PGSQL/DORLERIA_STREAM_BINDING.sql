-- A content's replication to a repository (StreamBinding): status 0 uploaded, 1 failed.
create table DORLERIA_STREAM_BINDING (
    BindingID serial primary key,
    ContentID integer not null references DORLERIA_CONTENT(ContentID),
    RepositoryID integer not null references DORLERIA_REPOSITORY(RepositoryID),
    ReplicationStatus integer not null,
    ErrorMessage text null,
    RTS timestamp not null,
    unique (ContentID, RepositoryID)
)

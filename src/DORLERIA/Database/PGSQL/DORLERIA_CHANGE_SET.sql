-- A change-set of a collection, once per ChangeSetKey; AggregatedBy is the aggregate that absorbed it.
create table DORLERIA_CHANGE_SET (
    ChangeSetID serial primary key,
    CollectionID integer not null references DORLERIA_COLLECTION(CollectionID),
    UserID integer not null references DORLERIA_USER(UserID),
    ChangeSetIdentifier text null,
    ChangeSetTime timestamp null,
    ChangeSetKey bytea not null,
    OriginalRepositoryID integer null references DORLERIA_REPOSITORY(RepositoryID),
    IsAggregate integer not null,
    AggregatedBy integer null,
    RTS timestamp not null,
    unique (CollectionID, ChangeSetKey)
)

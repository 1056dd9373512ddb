-- A stream of a collection as written (StreamWrite): where it resides, the change-set that brought
-- it (null when none), its class (0 change content, 1 serialized change-set) and RTS in write order;
-- LocatorID is a DORLERIA_STREAM_LOCATOR row (created after this table, so not a declared reference).
create table DORLERIA_STREAM_REPOSITORY (
    StreamID serial primary key,
    CollectionID integer not null references DORLERIA_COLLECTION(CollectionID),
    ChangeSetID integer null references DORLERIA_CHANGE_SET(ChangeSetID),
    ContentID integer not null references DORLERIA_CONTENT(ContentID),
    LocatorID integer not null,
    RepositoryID integer not null references DORLERIA_REPOSITORY(RepositoryID),
    ContentClass integer not null,
    IsAggregated integer not null,
    RTS timestamp not null,
    unique (CollectionID, LocatorID, RepositoryID)
)

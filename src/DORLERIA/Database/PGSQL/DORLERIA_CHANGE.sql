-- A change of an item: the latest row of a name (by ChangeTime, then ChangeID) is its present state.
create table DORLERIA_CHANGE (
    ChangeID serial primary key,
    ChangeSetID integer not null references DORLERIA_CHANGE_SET(ChangeSetID),
    NameID integer not null references DORLERIA_NAME(NameID),
    Kind integer not null,
    ContainerTime timestamp null,
    IncarnationTime timestamp not null,
    ChangeTime timestamp not null,
    ContentKey bytea null,
    FileSize bigint null,
    RTS timestamp not null
)

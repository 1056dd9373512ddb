-- A master record of the consensus node.
create table CUBE_MASTER (
    MasterID serial primary key,
    MasterKey bytea not null unique,
    ContingentID integer null,
    NodeID integer null,
    Content bytea null,
    CreatedTime timestamp not null,
    ModifiedTime timestamp not null
)

-- The master a node currently holds.
create table CUBE_MASTER_ACTIVE (
    NodeID integer primary key,
    MasterID integer not null,
    CapturedTime timestamp not null
)

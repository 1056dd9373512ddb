-- Nodes of a contingent.
create table CUBE_CONTINGENT_MEMBER (
    ContingentID integer not null,
    NodeID integer not null,
    CreatedTime timestamp not null,
    primary key (ContingentID, NodeID)
)

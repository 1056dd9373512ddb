-- Routes between network nodes.
create table CUBE_NODE_ROUTING (
    NodeID integer not null,
    TargetNodeID integer not null,
    Distance integer not null default 0,
    ModifiedTime timestamp not null,
    primary key (NodeID, TargetNodeID)
)

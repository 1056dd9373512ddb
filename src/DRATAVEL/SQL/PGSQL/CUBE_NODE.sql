-- A network node (NodeStatus, 105).
create table CUBE_NODE (
    NodeID serial primary key,
    KeyIdentifier varchar(256) not null unique,
    LNA bytea null,
    NodeURI text null,
    IsConsensusNode boolean not null default false,
    IsLocal boolean not null default false,
    CreatedTime timestamp not null,
    ModifiedTime timestamp not null
)

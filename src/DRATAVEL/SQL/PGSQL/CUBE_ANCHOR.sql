-- A stream (anchor) of attachments. RTS is its replication time stamp (last change).
create table CUBE_ANCHOR (
    AnchorID serial primary key,
    AnchorKey bytea not null unique,
    AnchorKey20 varchar(40) not null,
    OwnerName varchar(256) null,
    ContentLength bigint not null default 0,
    CreatedTime timestamp not null,
    ModifiedTime timestamp not null,
    RTS timestamp not null
)

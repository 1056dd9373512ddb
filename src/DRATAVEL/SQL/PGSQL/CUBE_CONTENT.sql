-- A content stream by its key; Content holds small contents kept inline (certificates).
create table CUBE_CONTENT (
    ContentID serial primary key,
    ContentKey bytea not null unique,
    ContentKey20 varchar(40) null,
    ContentLength bigint null,
    ContainerID integer null references CUBE_CONTENT_CONTAINER(ContainerID),
    Content bytea null,
    LastEvent varchar(64) null,
    CreatedTime timestamp not null,
    ModifiedTime timestamp not null
)

-- A contingent (a set of consensus nodes).
create table CUBE_CONTINGENT (
    ContingentID serial primary key,
    ContingentKey bytea not null unique,
    ContingentName varchar(256) null,
    CreatedTime timestamp not null
)

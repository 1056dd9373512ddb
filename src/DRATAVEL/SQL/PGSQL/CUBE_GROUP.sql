-- A group (GroupURI) whose members inherit its permissions.
create table CUBE_GROUP (
    GroupID serial primary key,
    GroupURI varchar(256) not null unique,
    OwnerName varchar(256) null,
    CreatedTime timestamp not null
)

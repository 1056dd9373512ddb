-- Explicit permissions (PermissionLevel) of a user or group (PermissionRecord, 192).
create table CUBE_USER_PRIVILEGE (
    UserName varchar(256) not null,
    PermissionLevel integer not null,
    GrantedBy varchar(256) null,
    CreatedTime timestamp not null,
    primary key (UserName, PermissionLevel)
)

-- A user of the repository, with its quota and storage use (SessionStatus, 107).
create table CUBE_USER (
    UserID serial primary key,
    UserName varchar(256) not null unique,
    GeneralAccess integer not null default 0,
    AssertedQuota bigint not null default 0,
    ActiveQuota bigint not null default 0,
    BSUsed bigint not null default 0,
    BSPurchased bigint not null default 0,
    CreatedTime timestamp not null,
    LastSeen timestamp null
)

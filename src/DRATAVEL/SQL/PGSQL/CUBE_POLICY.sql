-- A retention policy of an owner and storage group (PolicyStatus 108, PolicyReplication 305).
create table CUBE_POLICY (
    PolicyID serial primary key,
    PolicyKey bytea not null unique,
    PolicyOwner varchar(256) not null,
    StorageGroup varchar(256) not null,
    Origin varchar(256) null,
    BytesActive bigint not null default 0,
    BSUsed bigint not null default 0,
    BSPurchased bigint not null default 0,
    CreatedTime timestamp not null,
    ModifiedTime timestamp not null,
    LastCollected timestamp null,
    RTS timestamp not null
)

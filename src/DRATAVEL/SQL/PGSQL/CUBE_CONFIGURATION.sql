-- Repository settings (StorageKey, RepositoryLocation, RepositoryOwner) set by ConfigurationControl.
create table CUBE_CONFIGURATION (
    ConfigurationKey varchar(64) primary key,
    ValueS text null,
    ValueKey bytea null,
    ValueKey20 varchar(40) null,
    ValueI integer null,
    UserName varchar(256) null,
    ModifiedTime timestamp not null
)

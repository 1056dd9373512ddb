-- A backup of the repository (BackupStatus, 350).
create table CUBE_BACKUP (
    BackupID serial primary key,
    BackupLabel varchar(256) not null unique,
    MediaURI text null,
    Disposition integer not null,
    CreatedTime timestamp not null,
    ModifiedTime timestamp not null,
    ErrorMessage text null
)

-- Changes made to retentions, by whom and when.
create table CUBE_RETENTION_JOURNAL (
    JournalID serial primary key,
    RetentionID integer not null,
    Action varchar(64) not null,
    UserName varchar(256) not null,
    CreatedTime timestamp not null
)

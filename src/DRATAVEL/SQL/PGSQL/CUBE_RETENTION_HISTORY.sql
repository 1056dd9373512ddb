-- Retentions that ended (released or collected).
create table CUBE_RETENTION_HISTORY (
    RetentionID integer primary key,
    PolicyID integer not null,
    ItemKey bytea not null,
    ItemKind integer not null,
    StartTime timestamp not null,
    EndTime timestamp not null,
    RetentionDisposition integer not null
)

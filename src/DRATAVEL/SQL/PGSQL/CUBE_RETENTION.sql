-- An item (anchor or attachment, ItemKind) held by a policy (RetentionStatus 102, RetentionReplication 303).
create table CUBE_RETENTION (
    RetentionID serial primary key,
    PolicyID integer not null references CUBE_POLICY(PolicyID),
    ItemKey bytea not null,
    ItemKind integer not null,
    AnchorKey bytea null,
    PolicyDisposition integer not null default 0,
    RetentionDisposition integer not null default 0,
    StartTime timestamp not null,
    EndTime timestamp null,
    RTS timestamp not null,
    unique (PolicyID, ItemKey)
)

-- Replication state of an anchor per replication partner (RID), also the consensus status.
create table CUBE_ANCHOR_REPLICATION (
    AnchorID integer not null references CUBE_ANCHOR(AnchorID),
    RID integer not null default 0,
    LastRTS timestamp not null,
    LastModified timestamp not null,
    primary key (AnchorID, RID)
)

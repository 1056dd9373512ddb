-- Replication state of a policy per replication partner (RID).
create table CUBE_POLICY_REPLICATION (
    PolicyID integer not null references CUBE_POLICY(PolicyID),
    RID integer not null default 0,
    LastRTS timestamp not null,
    primary key (PolicyID, RID)
)

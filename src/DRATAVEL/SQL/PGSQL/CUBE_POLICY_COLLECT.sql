-- Collection runs of a policy (RetentionCollect).
create table CUBE_POLICY_COLLECT (
    CollectID serial primary key,
    PolicyID integer not null references CUBE_POLICY(PolicyID),
    JobID integer null,
    StartTime timestamp not null,
    EndTime timestamp null,
    ItemsCollected integer not null default 0,
    BytesCollected bigint not null default 0
)

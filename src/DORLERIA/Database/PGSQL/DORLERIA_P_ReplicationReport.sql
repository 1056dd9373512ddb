create function DORLERIA_P_ReplicationReport(
  "Timestamp" timestamp default null, "CollectionURI" text default null, "RepositoryURI" text default null,
  "LastReplicatedRTS" timestamp default null, "LastReceivedAT" timestamp default null, "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
begin
  -- a time not given (null) keeps the one reported before
  update DORLERIA_REPLICATION x set LastReplicatedRTS = coalesce("LastReplicatedRTS", x.LastReplicatedRTS),
      LastReceivedAT = coalesce("LastReceivedAT", x.LastReceivedAT), ErrorMessage = "ErrorMessage", ModifiedTime = "Timestamp"
    from DORLERIA_COLLECTION c, DORLERIA_REPOSITORY p
    where c.CollectionID = x.CollectionID and p.RepositoryID = x.RepositoryID
      and c.CollectionURI = "CollectionURI" and p.RepositoryURI = "RepositoryURI";
end $$

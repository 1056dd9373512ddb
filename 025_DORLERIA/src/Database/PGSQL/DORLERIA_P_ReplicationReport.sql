-- Placeholder until the replication procedures are written: does nothing.
create function DORLERIA_P_ReplicationReport(
  "Timestamp" timestamp default null, "CollectionURI" text default null, "RepositoryURI" text default null,
  "LastReplicatedRTS" timestamp default null, "LastReceivedAT" timestamp default null, "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
begin
  return;
end $$

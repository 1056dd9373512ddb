-- Placeholder until the replication procedures are written: no streams to replicate.
create function DORLERIA_P_Replication_PULL(
  "CollectionURI" text default null, "UseAggregate" integer default 0, "RecordCountLimit" integer default 20,
  "RepositoryURI" text default null, "LastRTS" timestamp default null)
returns setof refcursor language plpgsql as $$
begin
  return;
end $$

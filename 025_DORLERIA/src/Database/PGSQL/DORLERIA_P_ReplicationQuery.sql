-- Placeholder until the replication procedures are written: no replication rows.
create function DORLERIA_P_ReplicationQuery("CollectionURI" text default null, "RepositoryURI" text default null)
returns setof refcursor language plpgsql as $$
begin
  return;
end $$

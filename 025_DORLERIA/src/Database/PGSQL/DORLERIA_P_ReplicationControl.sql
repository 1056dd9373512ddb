-- Placeholder until the replication procedures are written: does nothing.
create function DORLERIA_P_ReplicationControl("CollectionURI" text default null, "Action" text default null)
returns setof refcursor language plpgsql as $$
begin
  return;
end $$

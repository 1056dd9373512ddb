-- Placeholder until the replication procedures are written: no change-set found.
create function DORLERIA_P_ChangeSetRead("CollectionURI" text default null, "ChangeSetKey" bytea default null)
returns setof refcursor language plpgsql as $$
begin
  return;
end $$

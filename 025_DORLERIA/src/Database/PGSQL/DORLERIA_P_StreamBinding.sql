-- Placeholder until the replication procedures are written: does nothing.
create function DORLERIA_P_StreamBinding(
  "Timestamp" timestamp default null, "RepositoryURI" text default null, "StreamKey" bytea default null,
  "ReplicationStatus" integer default null, "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
begin
  return;
end $$

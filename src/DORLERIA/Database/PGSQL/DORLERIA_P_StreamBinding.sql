create function DORLERIA_P_StreamBinding(
  "Timestamp" timestamp default null, "RepositoryURI" text default null, "StreamKey" bytea default null,
  "ReplicationStatus" integer default null, "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
declare
  v_repositoryid integer;
  v_contentid integer;
begin
  insert into DORLERIA_REPOSITORY (RepositoryURI, CreatedTime) values ("RepositoryURI", localtimestamp)
    on conflict (RepositoryURI) do update set RepositoryURI = excluded.RepositoryURI
    returning RepositoryID into v_repositoryid;
  insert into DORLERIA_CONTENT (ContentKey, CreatedTime) values ("StreamKey", localtimestamp)
    on conflict (ContentKey) do update set ContentKey = excluded.ContentKey
    returning ContentID into v_contentid;
  -- the upload's outcome for the stream on that repository (0 uploaded, 1 failed)
  insert into DORLERIA_STREAM_BINDING (ContentID, RepositoryID, ReplicationStatus, ErrorMessage, RTS)
    values (v_contentid, v_repositoryid, "ReplicationStatus", "ErrorMessage", coalesce("Timestamp", localtimestamp))
    on conflict (ContentID, RepositoryID) do update set ReplicationStatus = excluded.ReplicationStatus,
      ErrorMessage = excluded.ErrorMessage, RTS = excluded.RTS;
end $$

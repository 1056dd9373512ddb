create function DORLERIA_P_ChangeSetWrite(
  "UserName" text default null, "Timestamp" timestamp default null, "CollectionID" integer default null,
  "ChangeSetIdentifier" text default null, "ChangeSetTime" timestamp default null,
  "ChangeSetKey" bytea default null, "OriginalRepositoryURI" text default null, "IsAggregate" integer default 0)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_userid integer;
  v_repositoryid integer;
  v_id integer;
  v_inserted integer := 0;
begin
  -- a change-set is written once: its key (collection, user, original change-set) finds it again
  select ChangeSetID into v_id from DORLERIA_CHANGE_SET where CollectionID = "CollectionID" and ChangeSetKey = "ChangeSetKey";
  if v_id is null then
    insert into DORLERIA_USER (UserName, CreatedTime) values ("UserName", localtimestamp)
      on conflict (UserName) do update set UserName = excluded.UserName
      returning UserID into v_userid;
    if "OriginalRepositoryURI" is not null then
      insert into DORLERIA_REPOSITORY (RepositoryURI, CreatedTime) values ("OriginalRepositoryURI", localtimestamp)
        on conflict (RepositoryURI) do update set RepositoryURI = excluded.RepositoryURI
        returning RepositoryID into v_repositoryid;
    end if;
    insert into DORLERIA_CHANGE_SET (CollectionID, UserID, ChangeSetIdentifier, ChangeSetTime, ChangeSetKey, OriginalRepositoryID, IsAggregate, RTS)
      values ("CollectionID", v_userid, "ChangeSetIdentifier", "ChangeSetTime", "ChangeSetKey", v_repositoryid, coalesce("IsAggregate", 0), coalesce("Timestamp", localtimestamp))
      returning ChangeSetID into v_id;
    v_inserted := 1;
  end if;
  -- registration: tag, ID, disposition (1 inserted)
  open r for select 1, v_id, v_inserted;
  return next r;
end $$

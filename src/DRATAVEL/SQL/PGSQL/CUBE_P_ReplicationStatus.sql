create function CUBE_P_ReplicationStatus("EntityKind" text default null, "EntityKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_modified timestamp;
begin
  -- The last change of the catalog (anything replicated) or of one anchor.
  if "EntityKind" = 'anchor' then
    select RTS into v_modified from CUBE_ANCHOR where AnchorKey = "EntityKey";
  else
    select max(t) into v_modified from (
      select max(RTS) as t from CUBE_ANCHOR union all select max(RTS) from CUBE_ATTACHMENT
      union all select max(RTS) from CUBE_POLICY union all select max(RTS) from CUBE_RETENTION) m;
  end if;
  -- ConsensusReplicationStatus (361) by name; none when nothing was changed yet
  open r for select 361 as "RecordType", "EntityKind" as "EntityKind", "EntityKey" as "EntityKey", v_modified as "LastModified"
    where v_modified is not null;
  return next r;
end $$

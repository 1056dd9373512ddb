create function CUBE_P_RetentionCollect("Timestamp" timestamp default null, "PolicyID" integer default null)
returns setof refcursor language plpgsql as $$
declare
  v_items integer;
  v_bytes bigint;
begin
  -- A collection run of the policy: each stored content an ended retention of it held, which no
  -- active retention holds and no attachment refers to any more, is scheduled for cleanup; the
  -- ended retentions move to the history and the policy's active bytes are counted again.
  select count(*), coalesce(sum(c.ContentLength), 0) into v_items, v_bytes
    from CUBE_RETENTION e left join CUBE_CONTENT c on c.ContentKey = e.ItemKey
    where e.PolicyID = "PolicyID" and e.EndTime <= "Timestamp";
  -- each job due a microsecond after the one before: the manager fetches the jobs due after the
  -- last one it started
  insert into CUBE_JOB (JobType, SubjectID, DueTime, CreatedTime)
    select 'ContentCleanup', c.ContentID, "Timestamp" + row_number() over (order by c.ContentID) * interval '1 microsecond', "Timestamp"
    from CUBE_CONTENT c
    where c.ContainerID is not null
      and c.ContentKey in (select ItemKey from CUBE_RETENTION where PolicyID = "PolicyID" and EndTime <= "Timestamp")
      and not exists (select 1 from CUBE_RETENTION e where e.ItemKey = c.ContentKey and e.EndTime is null)
      and not exists (select 1 from CUBE_ATTACHMENT t where t.ContentKey = c.ContentKey and t.DeleteTime is null)
      and not exists (select 1 from CUBE_JOB j where j.JobType = 'ContentCleanup' and j.SubjectID = c.ContentID and j.Disposition is null);
  insert into CUBE_RETENTION_HISTORY (RetentionID, PolicyID, ItemKey, ItemKind, StartTime, EndTime, RetentionDisposition)
    select RetentionID, PolicyID, ItemKey, ItemKind, StartTime, EndTime, RetentionDisposition
    from CUBE_RETENTION where PolicyID = "PolicyID" and EndTime <= "Timestamp"
    on conflict (RetentionID) do nothing;
  delete from CUBE_RETENTION where PolicyID = "PolicyID" and EndTime <= "Timestamp";
  insert into CUBE_POLICY_COLLECT (PolicyID, StartTime, EndTime, ItemsCollected, BytesCollected)
    values ("PolicyID", "Timestamp", "Timestamp", v_items, v_bytes);
  update CUBE_POLICY set LastCollected = "Timestamp", BytesActive = (select coalesce(sum(c.ContentLength), 0)
      from CUBE_RETENTION e join CUBE_CONTENT c on c.ContentKey = e.ItemKey where e.PolicyID = "PolicyID")
    where PolicyID = "PolicyID";
end $$

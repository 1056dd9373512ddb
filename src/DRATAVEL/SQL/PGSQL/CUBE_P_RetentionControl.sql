create function CUBE_P_RetentionControl(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "ItemKey" bytea default null, "PolicyKey" bytea default null, "PolicyOwner" text default null,
  "StorageGroup" text default null, "ItemKind" integer default null, "AnchorKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_policyid integer;
begin
  if "Action" = 'StreamListing' then
    -- by position: the stream key, its kind and size, of each item the policy holds
    open r for select e.ItemKey, e.ItemKind, coalesce(c.ContentLength, t.ContentLength, 0)
      from CUBE_RETENTION e join CUBE_POLICY p on p.PolicyID = e.PolicyID
      left join CUBE_CONTENT c on c.ContentKey = e.ItemKey left join CUBE_ATTACHMENT t on t.AttachmentKey = e.ItemKey
      where p.PolicyKey = "PolicyKey" and e.EndTime is null order by e.RetentionID;
    return next r;
    return;
  elsif "Action" in ('Activate', 'Deactivate', 'AddPolicy', 'StampPolicy', 'ReplacePolicy') then
    insert into CUBE_POLICY (PolicyKey, PolicyOwner, StorageGroup, Origin, CreatedTime, ModifiedTime, RTS)
      values ("PolicyKey", "PolicyOwner", coalesce("StorageGroup", ''), 'local', "Timestamp", "Timestamp", "Timestamp")
      on conflict (PolicyKey) do nothing;
    select PolicyID into v_policyid from CUBE_POLICY where PolicyKey = "PolicyKey";
    if "Action" = 'Deactivate' then
      -- the retention ends: History (19012)
      update CUBE_RETENTION set EndTime = "Timestamp", RetentionDisposition = 19012, RTS = "Timestamp"
        where PolicyID = v_policyid and ItemKey = "ItemKey" and EndTime is null;
    else
      -- the policy holds the item from now: Active (19011)
      insert into CUBE_RETENTION (PolicyID, ItemKey, ItemKind, AnchorKey, RetentionDisposition, StartTime, RTS)
        values (v_policyid, "ItemKey", coalesce("ItemKind", 1), "AnchorKey", 19011, "Timestamp", "Timestamp")
        on conflict (PolicyID, ItemKey) do update set StartTime = excluded.StartTime, EndTime = null, RetentionDisposition = 19011, RTS = excluded.RTS
        where CUBE_RETENTION.EndTime is not null;
    end if;
    if found then
      insert into CUBE_RETENTION_JOURNAL (RetentionID, Action, UserName, CreatedTime)
        select RetentionID, "Action", "UserName", "Timestamp" from CUBE_RETENTION where PolicyID = v_policyid and ItemKey = "ItemKey";
    end if;
  elsif "Action" is distinct from 'Inquiry' then
    open r for select 900, 'E4364-13: CUBE_P_RetentionControl action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
    return;
  end if;
  -- RetentionStatus (102) by position: the item's retention under the policy while it is active
  -- (19011), or when this call ended it (19012)
  open r for select 102, p.PolicyOwner::text, p.StorageGroup::text, e.PolicyDisposition, e.RetentionDisposition, e.StartTime
    from CUBE_RETENTION e join CUBE_POLICY p on p.PolicyID = e.PolicyID
    where e.ItemKey = "ItemKey" and p.PolicyOwner = coalesce("PolicyOwner", "UserName") and p.StorageGroup = coalesce("StorageGroup", '')
      and (e.EndTime is null or ("Action" = 'Deactivate' and e.EndTime = "Timestamp"));
  return next r;
end $$

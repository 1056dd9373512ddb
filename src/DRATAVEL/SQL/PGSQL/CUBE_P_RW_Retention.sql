create function CUBE_P_RW_Retention(
  "StartTime" timestamp default null, "EndTime" timestamp default null,
  "ItemKind" integer default null, "PolicyKey" bytea default null, "ItemKey" bytea default null)
returns void language plpgsql as $$
begin
  -- the policy came before it in the replication stream
  insert into CUBE_RETENTION (PolicyID, ItemKey, ItemKind, RetentionDisposition, StartTime, EndTime, RTS)
    select PolicyID, "ItemKey", coalesce("ItemKind", 1), case when "EndTime" is null then 19011 else 19012 end, "StartTime", "EndTime", coalesce("EndTime", "StartTime")
    from CUBE_POLICY where PolicyKey = "PolicyKey"
    on conflict (PolicyID, ItemKey) do update set StartTime = excluded.StartTime, EndTime = excluded.EndTime,
      RetentionDisposition = excluded.RetentionDisposition, RTS = excluded.RTS;
end $$

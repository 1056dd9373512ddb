create function CUBE_P_RW_Policy(
  "PolicyKey" bytea default null, "PolicyOwner" text default null, "StorageGroup" text default null,
  "CreatedTime" timestamp default null, "LastCollected" timestamp default null,
  "BSUsed" bigint default null, "BSPurchased" bigint default null)
returns void language plpgsql as $$
begin
  insert into CUBE_POLICY (PolicyKey, PolicyOwner, StorageGroup, Origin, BSUsed, BSPurchased, CreatedTime, ModifiedTime, LastCollected, RTS)
    values ("PolicyKey", "PolicyOwner", coalesce("StorageGroup", ''), 'replication', coalesce("BSUsed", 0), coalesce("BSPurchased", 0),
      "CreatedTime", "CreatedTime", "LastCollected", "CreatedTime")
    on conflict (PolicyKey) do update set LastCollected = excluded.LastCollected, BSUsed = excluded.BSUsed, BSPurchased = excluded.BSPurchased;
end $$

create function CUBE_P_RW_Policy(
  "PolicyKey" bytea default null, "PolicyOwner" text default null, "StorageGroup" text default null,
  "CreatedTime" timestamp default null, "LastCollected" timestamp default null,
  "BSUsed" bigint default null, "BSPurchased" bigint default null)
returns void language plpgsql as $$
begin
end $$

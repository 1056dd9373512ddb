create function CUBE_P_QUOTA(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AffectedUserName" text default null, "UserNameRestriction" text default null,
  "CapacityRequested" bigint default null, "QuotaRequested" bigint default null,
  "VoucherCode" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$

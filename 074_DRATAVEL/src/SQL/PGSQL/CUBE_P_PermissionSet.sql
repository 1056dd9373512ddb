create function CUBE_P_PermissionSet(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AffectedUserName" text default null, "PermissionLevel" integer default null,
  "InitialQuota" bigint default null)
returns setof refcursor language plpgsql as $$
begin
end $$

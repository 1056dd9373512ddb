create function CUBE_P_PermissionSet(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AffectedUserName" text default null, "PermissionLevel" integer default null,
  "InitialQuota" bigint default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_changed integer;
begin
  if "Action" = 'grant' then
    insert into CUBE_USER_PRIVILEGE (UserName, PermissionLevel, GrantedBy, CreatedTime) values ("AffectedUserName", "PermissionLevel", "UserName", "Timestamp")
      on conflict (UserName, PermissionLevel) do nothing;
    get diagnostics v_changed = row_count;
    -- a user granted first gets its initial quota (one known from its sign-in has none yet)
    insert into CUBE_USER (UserName, AssertedQuota, CreatedTime) values ("AffectedUserName", coalesce("InitialQuota", 0), "Timestamp")
      on conflict (UserName) do update set AssertedQuota = excluded.AssertedQuota where CUBE_USER.AssertedQuota = 0;
  elsif "Action" = 'revoke' then
    delete from CUBE_USER_PRIVILEGE where UserName = "AffectedUserName" and PermissionLevel = "PermissionLevel";
    get diagnostics v_changed = row_count;
  else
    open r for select 900, 'E4538-02: CUBE_P_PermissionSet action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
    return;
  end if;
  -- AccessControlResult (120) by name: Disposition 1 when the permission changed, 0 when it stood
  open r for select 120 as "RecordType", v_changed as "Disposition", "AffectedUserName" as "UserName", "PermissionLevel" as "Permission";
  return next r;
end $$

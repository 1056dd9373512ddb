create function CUBE_P_PermissionsRead("UserName" text default null, "Format" integer default null)
returns setof refcursor language plpgsql as $$
declare
  permissions refcursor;
  groups refcursor;
begin
  if "Format" is not null then
    -- AccessControlResult (120) by name: the explicit permissions of the user (ExplicitBoth)
    open permissions for select 120 as "RecordType", 0 as "Disposition", UserName::text as "UserName", PermissionLevel as "Permission"
      from CUBE_USER_PRIVILEGE where UserName = "UserName" order by PermissionLevel;
    return next permissions;
    return;
  end if;
  -- PermissionRecord (192) by name: the permissions granted to this user or group; All (10)
  -- holds each level below it
  open permissions for select distinct 192 as "RecordType", p.UserName::text as "UserName", l.Level as "Permission"
    from CUBE_USER_PRIVILEGE p cross join lateral (select p.PermissionLevel
      union select generate_series(1, 9) where p.PermissionLevel = 10) l(Level)
    where p.UserName = "UserName" order by 3;
  return next permissions;
  -- GroupMemberResult (121) by name: the groups it is a member of now; the caller reads each in turn
  open groups for select 121 as "RecordType", GroupURI::text as "GroupURI", MemberName::text as "MemberName", RoleName::text as "RoleName"
    from CUBE_USER_GROUP where MemberName = "UserName"
      and (NotBefore is null or NotBefore <= now() at time zone 'utc') and (NotAfter is null or NotAfter > now() at time zone 'utc');
  return next groups;
end $$

create function CUBE_P_PermissionsRead("UserName" text default null, "Format" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$

create function CUBE_P_GroupMemberAdd()
returns setof refcursor language plpgsql as $$
begin
end $$

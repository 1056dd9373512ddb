create function CUBE_P_ContingentMemberRegister()
returns setof refcursor language plpgsql as $$
begin
end $$

create function CUBE_P_GroupRegister()
returns setof refcursor language plpgsql as $$
begin
end $$

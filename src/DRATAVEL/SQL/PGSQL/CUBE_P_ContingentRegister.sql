create function CUBE_P_ContingentRegister()
returns setof refcursor language plpgsql as $$
begin
end $$

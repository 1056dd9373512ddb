create function CUBE_P_UserRegister()
returns setof refcursor language plpgsql as $$
begin
end $$

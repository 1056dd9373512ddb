create function CUBE_P_AnchorRegister()
returns setof refcursor language plpgsql as $$
begin
end $$

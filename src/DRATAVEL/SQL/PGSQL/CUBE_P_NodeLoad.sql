create function CUBE_P_NodeLoad()
returns setof refcursor language plpgsql as $$
begin
end $$

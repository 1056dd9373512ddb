create function CUBE_P_NodeOpen()
returns setof refcursor language plpgsql as $$
begin
end $$

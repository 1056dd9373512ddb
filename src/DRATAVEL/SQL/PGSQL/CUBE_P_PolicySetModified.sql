create function CUBE_P_PolicySetModified()
returns setof refcursor language plpgsql as $$
begin
end $$

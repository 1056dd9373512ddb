create function CUBE_P_RR_Retentions()
returns setof refcursor language plpgsql as $$
begin
end $$

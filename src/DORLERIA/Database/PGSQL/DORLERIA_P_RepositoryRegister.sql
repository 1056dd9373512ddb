create function DORLERIA_P_RepositoryRegister("RepositoryURI" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_id integer;
  v_inserted integer;
begin
  insert into DORLERIA_REPOSITORY (RepositoryURI, CreatedTime) values ("RepositoryURI", localtimestamp)
    on conflict (RepositoryURI) do update set RepositoryURI = excluded.RepositoryURI
    returning RepositoryID, (xmax = 0)::integer into v_id, v_inserted;
  -- registration: tag, ID, disposition (1 inserted)
  open r for select 1, v_id, v_inserted;
  return next r;
end $$

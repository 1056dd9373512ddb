create function DORLERIA_P_CollectionBindings("CollectionURI" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- the repositories, other than the default ".", that hold streams of the collection
  open r for select distinct 12, p.RepositoryURI
    from DORLERIA_COLLECTION k
    join DORLERIA_STREAM_REPOSITORY sr on sr.CollectionID = k.CollectionID
    join DORLERIA_REPOSITORY p on p.RepositoryID = sr.RepositoryID
    where k.CollectionURI = "CollectionURI" and p.RepositoryURI <> '.';
  return next r;
end $$

create function DORLERIA_P_CollectionTraverse(
  "CollectionURI" text default null, "ContainerTime" timestamp default null, "ItemPath" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- the present incarnation of the item at the path, when it is not deleted (4) and belongs to the
  -- given incarnation of its container (none given: the first step)
  open r for select c.IncarnationTime from (
      select c.* from DORLERIA_CHANGE c
        join DORLERIA_NAME n on n.NameID = c.NameID
        join DORLERIA_COLLECTION k on k.CollectionID = n.CollectionID
        where k.CollectionURI = "CollectionURI" and n.ItemPath = "ItemPath"
        order by c.ChangeTime desc, c.ChangeID desc limit 1) c
    where c.Kind <> 4 and ("ContainerTime" is null or c.ContainerTime is null or c.ContainerTime = "ContainerTime");
  return next r;
end $$

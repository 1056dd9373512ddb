create function DORLERIA_P_ChangeSetRead("CollectionURI" text default null, "ChangeSetKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- the change-set the collection holds under the key: identifier, time, author
  open r for select 1, cs.ChangeSetIdentifier, cs.ChangeSetTime, u.UserName
    from DORLERIA_CHANGE_SET cs
      join DORLERIA_COLLECTION c on c.CollectionID = cs.CollectionID
      join DORLERIA_USER u on u.UserID = cs.UserID
    where c.CollectionURI = "CollectionURI" and cs.ChangeSetKey = "ChangeSetKey";
  return next r;
end $$

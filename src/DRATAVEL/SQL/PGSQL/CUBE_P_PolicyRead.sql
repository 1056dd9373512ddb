create function CUBE_P_PolicyRead("UserName" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- PolicyStatus (108) by name: the user's policies, with the bytes of the items they hold
  open r for select 108 as "RecordType", p.PolicyKey as "PolicyKey", p.PolicyOwner::text as "PolicyOwner", nullif(p.StorageGroup, '')::text as "StorageGroup",
      (select coalesce(sum(coalesce(c.ContentLength, t.ContentLength, 0)), 0)::bigint from CUBE_RETENTION e
        left join CUBE_CONTENT c on c.ContentKey = e.ItemKey left join CUBE_ATTACHMENT t on t.AttachmentKey = e.ItemKey
        where e.PolicyID = p.PolicyID and e.EndTime is null) as "BytesActive",
      p.Origin::text as "Origin"
    from CUBE_POLICY p where p.PolicyOwner = "UserName" order by p.PolicyID;
  return next r;
end $$

create function CUBE_P_QUERY(
  "UserName" text default null, "Timestamp" timestamp default null, "AnchorKey" bytea default null,
  "ContentType" text default null, "After" timestamp default null, "Before" timestamp default null,
  "Direction" integer default null, "Fetch" integer default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- AttachResult (101) by position: the anchor's attachments the user may read (those without
  -- access entries, the user's own, those with an entry for the user), of the content type, updated
  -- after After and before Before; Direction 1 (Backward) gives the newest first, Fetch 0 all.
  open r for select 101, t.ContentKey, t.InsertTime, t.UpdateTime, t.ContentType, t.ContentIndex, t.Content, null::integer,
      s.UserName::text, s.KeyIdentifier::text, s.SignatureMethod, s.SignatureTime, s.SignatureData
    from CUBE_ATTACHMENT t join CUBE_ANCHOR n on n.AnchorID = t.AnchorID
    left join lateral (select * from CUBE_SIGNATURE g where g.AttachmentID = t.AttachmentID order by g.SignatureID desc limit 1) s on true
    where n.AnchorKey = "AnchorKey" and t.DeleteTime is null
      and (t.Expires is null or t.Expires > "Timestamp")
      and ("ContentType" is null or t.ContentType = "ContentType")
      and ("After" is null or t.UpdateTime > "After") and ("Before" is null or t.UpdateTime < "Before")
      and (t.UserName = "UserName"
        or not exists (select 1 from CUBE_ATTACHMENT_ACCESS a where a.AttachmentID = t.AttachmentID)
        or exists (select 1 from CUBE_ATTACHMENT_ACCESS a where a.AttachmentID = t.AttachmentID and a.UserName = "UserName" and a.Privilege > 0))
    order by case when "Direction" = 1 then t.UpdateTime end desc, case when "Direction" = 1 then t.AttachmentID end desc,
      t.UpdateTime, t.AttachmentID
    limit nullif("Fetch", 0);
  return next r;
end $$

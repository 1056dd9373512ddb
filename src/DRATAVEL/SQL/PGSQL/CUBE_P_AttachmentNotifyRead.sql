create function CUBE_P_AttachmentNotifyRead(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AttachmentKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  update CUBE_NOTIFICATION s set LastNotified = "Timestamp"
    from CUBE_ATTACHMENT t join CUBE_ANCHOR n on n.AnchorID = t.AnchorID
    where t.AttachmentKey = "AttachmentKey" and s.AnchorKey = n.AnchorKey;
  -- NotificationRecipient (113) by name: the anchor's subscribers that may read the attachment
  open r for select 113 as "RecordType", s.UserName::text as "UserName"
    from CUBE_ATTACHMENT t join CUBE_ANCHOR n on n.AnchorID = t.AnchorID join CUBE_NOTIFICATION s on s.AnchorKey = n.AnchorKey
    where t.AttachmentKey = "AttachmentKey"
      and (t.UserName = s.UserName
        or not exists (select 1 from CUBE_ATTACHMENT_ACCESS a where a.AttachmentID = t.AttachmentID)
        or exists (select 1 from CUBE_ATTACHMENT_ACCESS a where a.AttachmentID = t.AttachmentID and a.UserName = s.UserName and a.Privilege > 0));
  return next r;
end $$

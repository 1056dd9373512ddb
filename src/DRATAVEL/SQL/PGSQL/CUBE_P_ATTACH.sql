create function CUBE_P_ATTACH(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AnchorKey" bytea default null, "AnchorKey20" text default null, "ContentKey" bytea default null,
  "ContentKey20" text default null, "ContentLength" bigint default null,
  "ContentType" text default null, "ContentIndex" text default null,
  "AttachmentKey" bytea default null, "AttachmentKey20" text default null,
  "SignatureMethod" integer default null, "SignerUserName" text default null,
  "SignerKeyIdentifier" text default null, "SignatureTime" timestamp default null,
  "SignatureData" bytea default null, "Expires" timestamp default null, "Content" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_anchorid integer;
  v_attachmentid integer;
  v_disposition integer;
begin
  select AttachmentID into v_attachmentid from CUBE_ATTACHMENT where AttachmentKey = "AttachmentKey";
  if "Action" = 'Detach' then
    -- AttachNotFound (404) when there is nothing to detach
    if v_attachmentid is null then
      open r for select 404, "ContentKey", "Timestamp", "Timestamp", coalesce("ContentType", ''), coalesce("ContentIndex", ''), null::bytea, 0;
      return next r;
      return;
    end if;
    update CUBE_ATTACHMENT set DeleteTime = "Timestamp", UpdateTime = "Timestamp", RTS = "Timestamp" where AttachmentID = v_attachmentid;
    v_disposition := 2;
  else
    insert into CUBE_ANCHOR (AnchorKey, AnchorKey20, OwnerName, CreatedTime, ModifiedTime, RTS)
      values ("AnchorKey", "AnchorKey20", "UserName", "Timestamp", "Timestamp", "Timestamp")
      on conflict (AnchorKey) do update set ModifiedTime = excluded.ModifiedTime, RTS = excluded.RTS
      returning AnchorID into v_anchorid;
    if v_attachmentid is null then
      -- NEW (1)
      insert into CUBE_ATTACHMENT (AttachmentKey, AttachmentKey20, AnchorID, ContentID, ContentKey, ContentLength, ContentType, ContentIndex,
          Content, UserName, Disposition, InsertTime, UpdateTime, Expires, RTS)
        values ("AttachmentKey", "AttachmentKey20", v_anchorid, (select ContentID from CUBE_CONTENT where ContentKey = "ContentKey"), "ContentKey",
          "ContentLength", coalesce("ContentType", ''), coalesce("ContentIndex", ''), "Content", "UserName", 1, "Timestamp", "Timestamp", "Expires", "Timestamp")
        returning AttachmentID into v_attachmentid;
      v_disposition := 1;
    elsif "Action" = 'AttachOrReplace' then
      -- UPDATE (2): content, expiry and signature replaced
      update CUBE_ATTACHMENT set Content = "Content", ContentLength = "ContentLength", Expires = "Expires", UserName = "UserName",
          Disposition = 2, UpdateTime = "Timestamp", DeleteTime = null, RTS = "Timestamp"
        where AttachmentID = v_attachmentid;
      delete from CUBE_SIGNATURE where AttachmentID = v_attachmentid;
      v_disposition := 2;
    else
      -- UPDATE (2), AttachOrStamp: the attachment stays, its time is stamped
      update CUBE_ATTACHMENT set Disposition = 2, UpdateTime = "Timestamp", DeleteTime = null, RTS = "Timestamp" where AttachmentID = v_attachmentid;
      v_disposition := 2;
    end if;
    if "SignatureData" is not null then
      delete from CUBE_SIGNATURE where AttachmentID = v_attachmentid and KeyIdentifier = "SignerKeyIdentifier";
      insert into CUBE_SIGNATURE (AttachmentID, UserName, KeyIdentifier, CertificateID, SignatureMethod, SignatureTime, SignatureData, AttachTime, RTS)
        values (v_attachmentid, "SignerUserName", "SignerKeyIdentifier",
          (select max(CertificateID) from CUBE_CERTIFICATE where KeyIdentifier = "SignerKeyIdentifier"),
          coalesce("SignatureMethod", 0), "SignatureTime", "SignatureData", "Timestamp", "Timestamp");
    end if;
  end if;
  insert into CUBE_ATTACHMENT_JOURNAL (AttachmentID, Action, UserName, CreatedTime) values (v_attachmentid, coalesce("Action", ''), "UserName", "Timestamp");
  -- AttachResult (101) by position: 1-7 the attachment, 8-12 its newest signature
  open r for select 101, t.ContentKey, t.InsertTime, t.UpdateTime, t.ContentType, t.ContentIndex, t.Content, v_disposition,
      s.UserName::text, s.KeyIdentifier::text, s.SignatureMethod, s.SignatureTime, s.SignatureData
    from CUBE_ATTACHMENT t
    left join lateral (select * from CUBE_SIGNATURE g where g.AttachmentID = t.AttachmentID order by g.SignatureID desc limit 1) s on true
    where t.AttachmentID = v_attachmentid;
  return next r;
end $$

create function CUBE_P_ReplicationRead(
  "Action" text default null, "RTSAfter" timestamp default null, "RTSBefore" timestamp default null,
  "RID" integer default null, "MaxCount" integer default null, "EntityKind" text default null,
  "EntityKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_anchor record;
  v_attachment record;
  v_lastrts timestamp;
begin
  -- One result set per record, in the order the writer replays them: the header (300), the
  -- policies changed in the window (305), then by RTS each anchor changed in the window (301) with
  -- its retentions (303) and each of its attachments (302) with its access entries (306),
  -- signatures (304) and retentions, then the retentions changed in the window of other streams;
  -- the trailer (349) last, with the last RTS read and RID 0 when nothing was read. MaxCount 0
  -- reads all anchors; EntityKind 'key' reads the anchor EntityKey. Records are read by name.
  open r for select 300 as "RecordType", (select ValueKey from CUBE_CONFIGURATION where ConfigurationKey = 'StorageKey') as "StorageKey",
      coalesce("RID", 0) as "RID", true as "IsEffective", "RTSAfter" is null as "IsFirstHeader", "RTSAfter" as "AfterRTS";
  return next r;
  select max(RTS) into v_lastrts from CUBE_POLICY where ("RTSAfter" is null or RTS > "RTSAfter") and ("RTSBefore" is null or RTS <= "RTSBefore");
  r := null;
  open r for select 305 as "RecordType", PolicyKey as "PolicyKey", PolicyOwner::text as "PolicyOwner", nullif(StorageGroup, '')::text as "StorageGroup",
      CreatedTime as "CreatedTime", LastCollected as "LastCollected", BSUsed as "BSUsed", BSPurchased as "BSPurchased"
    from CUBE_POLICY where ("RTSAfter" is null or RTS > "RTSAfter") and ("RTSBefore" is null or RTS <= "RTSBefore") order by PolicyID;
  return next r;
  for v_anchor in select AnchorID, AnchorKey, ContentLength, RTS from CUBE_ANCHOR
      where (coalesce("EntityKind", 'catalog') <> 'key' or AnchorKey = "EntityKey")
        and ("RTSAfter" is null or RTS > "RTSAfter") and ("RTSBefore" is null or RTS <= "RTSBefore")
      order by RTS, AnchorID limit nullif("MaxCount", 0) loop
    v_lastrts := greatest(v_lastrts, v_anchor.RTS);
    r := null;
    open r for select 301 as "RecordType", v_anchor.AnchorKey as "AnchorKey", v_anchor.ContentLength as "ContentLength", v_anchor.RTS as "RTS";
    return next r;
    r := null;
    open r for select 303 as "RecordType", e.StartTime as "StartTime", e.EndTime as "EndTime", p.PolicyKey as "PolicyKey", e.ItemKey as "ItemKey", e.ItemKind as "ItemKind"
      from CUBE_RETENTION e join CUBE_POLICY p on p.PolicyID = e.PolicyID where e.ItemKey = v_anchor.AnchorKey order by e.RetentionID;
    return next r;
    for v_attachment in select AttachmentID, AttachmentKey from CUBE_ATTACHMENT where AnchorID = v_anchor.AnchorID order by AttachmentID loop
      r := null;
      open r for select 302 as "RecordType", v_anchor.AnchorKey as "AnchorKey", ContentKey as "ContentKey", ContentType as "ContentType",
          ContentIndex as "ContentIndex", InsertTime as "InsertTime", UpdateTime as "UpdateTime", DeleteTime as "DeleteTime", Content as "Content"
        from CUBE_ATTACHMENT where AttachmentID = v_attachment.AttachmentID;
      return next r;
      r := null;
      open r for select 306 as "RecordType", UserName::text as "UserName", Privilege as "Privilege", CreatedTime as "CreatedTime"
        from CUBE_ATTACHMENT_ACCESS where AttachmentID = v_attachment.AttachmentID order by UserName;
      return next r;
      r := null;
      -- a signature goes with its certificate, whose content the reader adds before it
      open r for select 304 as "RecordType", s.AttachTime as "AttachTime", s.SignatureTime as "SignatureTime", k.AlgorithmOID::text as "AlgorithmOID",
          s.SignatureMethod as "SignatureMethod", s.SignatureData as "SignatureData", s.KeyIdentifier::text as "KeyIdentifier",
          k.PublicKeyInfo as "PublicKeyInfo", k.KeyBitSize as "KeyBitSize", c.CertificateType::text as "CertificateType", n.ContentKey as "CertificateContentKey"
        from CUBE_SIGNATURE s join CUBE_CERTIFICATE c on c.CertificateID = s.CertificateID join CUBE_CONTENT n on n.ContentID = c.ContentID
        left join CUBE_PUBLIC_KEY k on k.KeyIdentifier = s.KeyIdentifier
        where s.AttachmentID = v_attachment.AttachmentID order by s.SignatureID;
      return next r;
      r := null;
      open r for select 303 as "RecordType", e.StartTime as "StartTime", e.EndTime as "EndTime", p.PolicyKey as "PolicyKey", e.ItemKey as "ItemKey", e.ItemKind as "ItemKind"
        from CUBE_RETENTION e join CUBE_POLICY p on p.PolicyID = e.PolicyID where e.ItemKey = v_attachment.AttachmentKey order by e.RetentionID;
      return next r;
    end loop;
  end loop;
  if coalesce("EntityKind", 'catalog') <> 'key' then
    select greatest(v_lastrts, max(RTS)) into v_lastrts from CUBE_RETENTION e
      where ("RTSAfter" is null or RTS > "RTSAfter") and ("RTSBefore" is null or RTS <= "RTSBefore")
        and not exists (select 1 from CUBE_ANCHOR where AnchorKey = e.ItemKey) and not exists (select 1 from CUBE_ATTACHMENT where AttachmentKey = e.ItemKey);
    r := null;
    open r for select 303 as "RecordType", e.StartTime as "StartTime", e.EndTime as "EndTime", p.PolicyKey as "PolicyKey", e.ItemKey as "ItemKey", e.ItemKind as "ItemKind"
      from CUBE_RETENTION e join CUBE_POLICY p on p.PolicyID = e.PolicyID
      where ("RTSAfter" is null or e.RTS > "RTSAfter") and ("RTSBefore" is null or e.RTS <= "RTSBefore")
        and not exists (select 1 from CUBE_ANCHOR where AnchorKey = e.ItemKey) and not exists (select 1 from CUBE_ATTACHMENT where AttachmentKey = e.ItemKey)
      order by e.RetentionID;
    return next r;
  end if;
  r := null;
  open r for select 349 as "RecordType", case when v_lastrts is null then 0 else coalesce(nullif("RID", 0), 1) end as "RID",
      coalesce(v_lastrts, "RTSAfter") as "LastRTS", true as "IsEffective";
  return next r;
end $$

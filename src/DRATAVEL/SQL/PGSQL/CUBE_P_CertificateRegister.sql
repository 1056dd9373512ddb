create function CUBE_P_CertificateRegister(
  "Timestamp" timestamp default null, "KeyIdentifier" text default null, "ContentKey" bytea default null,
  "ContentKey20" text default null, "Content" bytea default null, "CertificateType" text default null,
  "PublicKeyInfo" bytea default null, "AlgorithmOID" text default null, "CommonName" text default null,
  "KeyBitSize" integer default null, "WantResult" integer default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_contentid integer;
  v_certificateid integer;
begin
  -- The encoded certificate is kept as an inline content under its content key.
  insert into CUBE_CONTENT (ContentKey, ContentKey20, ContentLength, Content, LastEvent, CreatedTime, ModifiedTime)
    values ("ContentKey", "ContentKey20", length("Content"), "Content", 'CertificateRegister', "Timestamp", "Timestamp")
    on conflict (ContentKey) do update set Content = coalesce(CUBE_CONTENT.Content, excluded.Content),
      ContentLength = coalesce(CUBE_CONTENT.ContentLength, excluded.ContentLength)
    returning ContentID into v_contentid;
  insert into CUBE_PUBLIC_KEY (KeyIdentifier, PublicKeyInfo, AlgorithmOID, KeyBitSize, CommonName, CreatedTime)
    values ("KeyIdentifier", "PublicKeyInfo", "AlgorithmOID", coalesce("KeyBitSize", 0), "CommonName", "Timestamp")
    on conflict (KeyIdentifier) do nothing;
  insert into CUBE_CERTIFICATE (ContentID, KeyIdentifier, CertificateType, CommonName, CreatedTime)
    values (v_contentid, "KeyIdentifier", "CertificateType", "CommonName", "Timestamp")
    on conflict (ContentID) do update set KeyIdentifier = excluded.KeyIdentifier
    returning CertificateID into v_certificateid;
  -- CertificateStatus (110): CertificateID, KeyIdentifier
  if "WantResult" = 1 then
    open r for select 110, v_certificateid, "KeyIdentifier";
    return next r;
  end if;
end $$

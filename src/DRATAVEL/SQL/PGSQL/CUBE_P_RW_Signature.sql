create function CUBE_P_RW_Signature(
  "AttachmentKey" bytea default null, "AttachTime" timestamp default null,
  "SignatureTime" timestamp default null, "SignatureMethod" integer default null,
  "SignatureData" bytea default null, "KeyIdentifier" text default null,
  "AlgorithmOID" text default null, "PublicKeyInfo" bytea default null,
  "KeyBitSize" integer default null, "CertificateID" integer default null)
returns void language plpgsql as $$
begin
  -- one signature per attachment and key; its user is named as Authenticate names the certificate's
  delete from CUBE_SIGNATURE where AttachmentID = (select AttachmentID from CUBE_ATTACHMENT where AttachmentKey = "AttachmentKey") and KeyIdentifier = "KeyIdentifier";
  insert into CUBE_SIGNATURE (AttachmentID, UserName, KeyIdentifier, CertificateID, SignatureMethod, SignatureTime, SignatureData, AttachTime, RTS)
    select AttachmentID, (select CommonName || case when IsTrustedName then '' else '/' || KeyIdentifier end from CUBE_CERTIFICATE where CertificateID = "CertificateID"), "KeyIdentifier", "CertificateID",
      coalesce("SignatureMethod", 0), "SignatureTime", "SignatureData", "AttachTime", "AttachTime"
    from CUBE_ATTACHMENT where AttachmentKey = "AttachmentKey";
end $$

create function CUBE_P_RW_Signature(
  "AttachmentKey" bytea default null, "AttachTime" timestamp default null,
  "SignatureTime" timestamp default null, "SignatureMethod" integer default null,
  "SignatureData" bytea default null, "KeyIdentifier" text default null,
  "AlgorithmOID" text default null, "PublicKeyInfo" bytea default null,
  "KeyBitSize" integer default null, "CertificateID" integer default null)
returns void language plpgsql as $$
begin
end $$

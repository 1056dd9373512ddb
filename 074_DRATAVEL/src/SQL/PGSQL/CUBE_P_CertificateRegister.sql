create function CUBE_P_CertificateRegister(
  "Timestamp" timestamp default null, "KeyIdentifier" text default null,
  "ContentKey" bytea default null, "ContentKey20" text default null, "Content" bytea default null,
  "CertificateType" text default null, "PublicKeyInfo" bytea default null,
  "AlgorithmOID" text default null, "CommonName" text default null, "KeyBitSize" integer default null,
  "WantResult" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$

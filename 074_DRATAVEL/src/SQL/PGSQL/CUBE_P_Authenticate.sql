create function CUBE_P_Authenticate(
  "Action" text default null, "Verifier" bytea default null, "AccessToken" text default null,
  "ClientIP" text default null, "Timestamp" timestamp default null, "KeyIdentifier" text default null,
  "SessionIdentifier" text default null, "CertificateContentKey" bytea default null,
  "CertificateContent" bytea default null, "CertificateType" text default null,
  "PublicKeyInfo" bytea default null, "AlgorithmOID" text default null, "CommonName" text default null,
  "KeyBitSize" integer default null, "IsTrustedName" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$

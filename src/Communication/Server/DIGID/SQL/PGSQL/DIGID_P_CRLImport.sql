create function DIGID_P_CRLImport("DomainName" text default null, "SignerID" integer default null, "CRLNumber" bigint default null,
  "CRLHashSHA1" bytea default null, "CRLBytes" bytea default null)
returns void language sql as $$
  insert into DIGID_ISSUER_CRL(DomainName, SignerID, CRLNumber, CRLHashSHA1, CRLBytes)
    values ("DomainName", "SignerID", coalesce("CRLNumber", 0), "CRLHashSHA1", "CRLBytes")
    on conflict (CRLHashSHA1) do nothing
$$

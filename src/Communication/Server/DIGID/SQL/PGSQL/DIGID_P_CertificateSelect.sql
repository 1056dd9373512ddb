create function DIGID_P_CertificateSelect("Purpose" text default null, "IssuerNameHashSHA1" bytea default null, "IssuerKeyHashSHA1" bytea default null)
returns table("RecordType" integer, "Domain" text, "CertificateRef" integer) language sql as $$
  -- The domain whose authority holds the issuer key (SHA-1 of the public key or the subject key
  -- identifier), with its certificate id; no record for a key of no domain authority.
  select 1, d.DomainName, d.CertificateID
    from DIGID_DOMAIN_CERTIFICATE d join DIGID_KEY_CONTAINER k on k.ID = d.KeyContainerID
      join DIGID_CERTIFICATE_DATA c on c.ID = d.CertificateID
    where k.KeyIdentifier = "IssuerKeyHashSHA1" or c.SubjectKeyIdentifier = "IssuerKeyHashSHA1"
$$

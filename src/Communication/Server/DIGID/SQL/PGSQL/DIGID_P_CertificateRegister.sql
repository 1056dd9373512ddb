create function DIGID_P_CertificateRegister("CertificateHash" bytea default null, "CertificateData" bytea default null,
  "SubjectKeyIdentifier" bytea default null, "SubjectNameID" integer default null, "SelectResult" integer default null)
returns integer language plpgsql as $$
-- The id of a certificate, keyed by the SHA-1 of its encoding, registered on first use.
declare id integer;
begin
  insert into DIGID_CERTIFICATE_DATA(CertificateHash, CertificateData, SubjectKeyIdentifier, SubjectNameID)
    values ("CertificateHash", "CertificateData", "SubjectKeyIdentifier", "SubjectNameID")
    on conflict (CertificateHash) do update set SubjectKeyIdentifier = coalesce(DIGID_CERTIFICATE_DATA.SubjectKeyIdentifier, excluded.SubjectKeyIdentifier),
      SubjectNameID = coalesce(DIGID_CERTIFICATE_DATA.SubjectNameID, excluded.SubjectNameID)
    returning DIGID_CERTIFICATE_DATA.ID into id;
  return id;
end $$

create function DIGID_P_CertificateStatus("IssuerNameEncoded" bytea default null, "IssuerNameHashSHA1" bytea default null,
  "IssuerKeyHashSHA1" bytea default null, "SerialNumber" bytea default null)
returns table("RecordType" integer, "Status" text, "RevokedAt" timestamp, "Reason" integer) language sql as $$
  -- R-STATUS of the certificate an issuer (by encoded name or name hash) gave this serial number
  -- (DER integer content): good, revoked (with time and reason) or unknown.
  select 1, coalesce(min(case s.Status when 'good' then 'good' when 'revoked' then 'revoked' end), 'unknown'),
      min(s.RevocationTime), min(s.RevocationReason)
    from DIGID_CERTIFICATE_NAME n join DIGID_CERTIFICATE_STATUS s on s.IssuerNameID = n.ID
    where (n.EncodedName = "IssuerNameEncoded" or n.NameHashSHA1 = "IssuerNameHashSHA1")
      and s.SerialNumber = (select sum(get_byte("SerialNumber", i)::bigint << (8 * (length("SerialNumber") - 1 - i)))
                              from generate_series(0, length("SerialNumber") - 1) i)
$$

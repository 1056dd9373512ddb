create function DIGID_P_CRLRead("SignerID" integer default null)
returns table("RecordType" integer, "CRL" bytea) language sql as $$
  -- The signer's latest CRL: highest CRL number, then the last imported.
  select 1, c.CRLBytes from DIGID_ISSUER_CRL c where c.SignerID = "SignerID" order by c.CRLNumber desc, c.ID desc limit 1
$$

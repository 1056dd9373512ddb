create function DIGID_P_NameRegister("EncodedName" bytea default null, "NameText" text default null, "NameHashSHA1" bytea default null)
returns integer language plpgsql as $$
-- The id of an encoded distinguished name, registered on first use; a hash given later fills in
-- one that is missing.
declare id integer;
begin
  insert into DIGID_CERTIFICATE_NAME(EncodedName, NameText, NameHashSHA1) values ("EncodedName", "NameText", "NameHashSHA1")
    on conflict (EncodedName) do update set NameText = coalesce(DIGID_CERTIFICATE_NAME.NameText, excluded.NameText),
      NameHashSHA1 = coalesce(DIGID_CERTIFICATE_NAME.NameHashSHA1, excluded.NameHashSHA1)
    returning DIGID_CERTIFICATE_NAME.ID into id;
  return id;
end $$

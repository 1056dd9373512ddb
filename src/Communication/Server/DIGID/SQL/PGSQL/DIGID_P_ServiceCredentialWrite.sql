create function DIGID_P_ServiceCredentialWrite("AccessToken" text default null, "Timestamp" timestamp default null, "ServiceName" text default null,
  "Key" text default null, "Value" bytea default null)
returns void language plpgsql as $$
-- Stores the credential under the key for the name the access token was granted to, replacing
-- an earlier value.
declare t timestamp := coalesce("Timestamp", now() at time zone 'utc');
declare subject text;
begin
  select a.NameGranted into subject from DIGID_SERVICE_ACCESS_TOKEN a
    where a.AccessToken = "AccessToken" and a.ServiceName = "ServiceName" and a.TokenState = 0 and a.Expires > t
    order by a.ID desc limit 1;
  if subject is null then
    raise exception 'E4654-07: access token was not accepted for service %.', coalesce("ServiceName", 'null');
  end if;
  if "Key" is null then
    raise exception 'E4654-08: credential key required.';
  end if;
  insert into DIGID_SERVICE_CREDENTIAL(SubjectName, ServiceName, CredentialKey, CredentialData, T0, T1)
    values (subject, "ServiceName", "Key", "Value", t, t)
    on conflict (SubjectName, ServiceName, CredentialKey) do update set CredentialData = excluded.CredentialData, T1 = excluded.T1;
end $$

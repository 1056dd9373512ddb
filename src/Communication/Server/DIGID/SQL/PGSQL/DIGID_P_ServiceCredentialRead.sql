create function DIGID_P_ServiceCredentialRead("AccessToken" text default null, "Timestamp" timestamp default null, "ServiceName" text default null,
  "Key" text default null)
returns table("Value" bytea) language plpgsql as $$
-- The credential stored under the key for the name the access token was granted to; no row when
-- there is none. A token that is unknown, expired or not granted for the service is refused.
declare subject text;
begin
  select t.NameGranted into subject from DIGID_SERVICE_ACCESS_TOKEN t
    where t.AccessToken = "AccessToken" and t.ServiceName = "ServiceName" and t.TokenState = 0
      and t.Expires > coalesce("Timestamp", now() at time zone 'utc')
    order by t.ID desc limit 1;
  if subject is null then
    raise exception 'E4654-07: access token was not accepted for service %.', coalesce("ServiceName", 'null');
  end if;
  return query select c.CredentialData from DIGID_SERVICE_CREDENTIAL c
    where c.SubjectName = subject and c.ServiceName = "ServiceName" and c.CredentialKey = "Key";
end $$

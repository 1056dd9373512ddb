create function DIGID_P_WriteAccessToken("AccessToken" text default null, "NameGranted" text default null, "ServiceName" text default null,
  "Timestamp" timestamp default null, "SessionKey" bytea default null, "TokenState" integer default null, "TTL" integer default null)
returns integer language plpgsql as $$
-- One row per service granted under the token; it expires TTL seconds after the timestamp. State
-- 4989 is a host verification token waiting for its promotion, 0 an active token.
declare t timestamp := coalesce("Timestamp", now() at time zone 'utc');
declare id integer;
begin
  insert into DIGID_SERVICE_ACCESS_TOKEN(AccessToken, NameGranted, ServiceName, SessionKey, TokenState, T0, Expires)
    values ("AccessToken", "NameGranted", "ServiceName", "SessionKey", coalesce("TokenState", 0), t, t + make_interval(secs => coalesce("TTL", 3600)))
    returning DIGID_SERVICE_ACCESS_TOKEN.ID into id;
  return id;
end $$

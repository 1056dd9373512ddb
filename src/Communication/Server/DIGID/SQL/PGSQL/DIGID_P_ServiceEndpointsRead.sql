create function DIGID_P_ServiceEndpointsRead("DomainName" text default null, "ServiceName" text default null)
returns table("RecordType" integer, "Service" text, "URL" text) language sql as $$
  -- The domain's endpoints of the service, or of every service when none is named.
  select 1, e.ServiceName, e.Endpoint from DIGID_SERVICE_ENDPOINT e
    where lower(e.DomainName) = lower("DomainName") and ("ServiceName" is null or e.ServiceName = "ServiceName")
    order by e.ID
$$

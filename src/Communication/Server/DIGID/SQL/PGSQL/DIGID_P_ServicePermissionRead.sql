create function DIGID_P_ServicePermissionRead("SubjectName" text default null)
returns table("RecordType" integer, "Service" text, "Requestor" text, "ScopeList" text) language sql as $$
  select 1, p.ServiceName, p.RequestorName, p.Scopes from DIGID_SERVICE_PERMISSION p
    where p.SubjectName = "SubjectName" order by p.ServiceName, p.RequestorName
$$

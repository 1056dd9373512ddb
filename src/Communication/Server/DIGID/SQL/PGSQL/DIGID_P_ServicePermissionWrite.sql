create function DIGID_P_ServicePermissionWrite("Timestamp" timestamp default null, "SubjectName" text default null, "ServiceName" text default null,
  "RequestorName" text default null, "Scopes" text default null)
returns void language sql as $$
  insert into DIGID_SERVICE_PERMISSION(SubjectName, ServiceName, RequestorName, Scopes, T0, T1)
    values ("SubjectName", "ServiceName", "RequestorName", coalesce("Scopes", ''),
      coalesce("Timestamp", now() at time zone 'utc'), coalesce("Timestamp", now() at time zone 'utc'))
    on conflict (SubjectName, ServiceName, RequestorName) do update set Scopes = excluded.Scopes, T1 = excluded.T1
$$

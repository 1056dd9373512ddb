create function CUBE_P_ContentReport(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "ContentKey" bytea default null, "ContentKey20" text default null,
  "ContentLength" bigint default null, "ContainerURI" text default null,
  "ContainerKind" integer default null, "Content" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$

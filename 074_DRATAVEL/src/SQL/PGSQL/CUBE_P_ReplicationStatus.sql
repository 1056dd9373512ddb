create function CUBE_P_ReplicationStatus("EntityKind" text default null, "EntityKey" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$

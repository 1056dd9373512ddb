create function CUBE_P_RW_Anchor("AnchorKey" bytea default null, "AnchorKey20" text default null, "Timestamp" timestamp default null)
returns void language plpgsql as $$
begin
end $$

create function CUBE_P_RW_Anchor("AnchorKey" bytea default null, "AnchorKey20" text default null, "Timestamp" timestamp default null)
returns void language plpgsql as $$
begin
  -- a replicated anchor keeps the newer of the two RTS
  insert into CUBE_ANCHOR (AnchorKey, AnchorKey20, CreatedTime, ModifiedTime, RTS) values ("AnchorKey", "AnchorKey20", "Timestamp", "Timestamp", "Timestamp")
    on conflict (AnchorKey) do update set ModifiedTime = greatest(CUBE_ANCHOR.ModifiedTime, excluded.ModifiedTime), RTS = greatest(CUBE_ANCHOR.RTS, excluded.RTS);
end $$

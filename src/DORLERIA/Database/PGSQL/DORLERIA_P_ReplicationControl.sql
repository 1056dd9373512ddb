create function DORLERIA_P_ReplicationControl("CollectionURI" text default null, "Action" text default null)
returns setof refcursor language plpgsql as $$
begin
  -- retransmit: every stream of the collection is pending again for each of its repositories
  if "Action" = 'retransmit' then
    update DORLERIA_REPLICATION x set LastReplicatedRTS = null
      from DORLERIA_COLLECTION c where c.CollectionID = x.CollectionID and c.CollectionURI = "CollectionURI";
  end if;
end $$

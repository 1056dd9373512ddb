-- An item path of a collection ("a/b/c"); Depth is the number of segments less one.
create table DORLERIA_NAME (
    NameID serial primary key,
    CollectionID integer not null references DORLERIA_COLLECTION(CollectionID),
    ItemPath text not null,
    ContainerPath text not null,
    ItemName text not null,
    Depth integer not null,
    unique (CollectionID, ItemPath)
)

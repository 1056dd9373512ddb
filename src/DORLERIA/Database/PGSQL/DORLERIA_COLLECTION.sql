-- A collection by its URI; InstanceKey tells the latest registering instance (user, URI, time).
create table DORLERIA_COLLECTION (
    CollectionID serial primary key,
    CollectionURI text not null unique,
    DisplayName text null,
    UserID integer null references DORLERIA_USER(UserID),
    IncarnationTime timestamp not null,
    InstanceKey bytea null,
    ModifiedTime timestamp not null
)

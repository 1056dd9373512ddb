create table DIGID_SERVICE_ACCESS_TOKEN (
    ID serial primary key,
    AccessToken text not null,
    NameGranted text not null,
    ServiceName text not null,
    SessionKey bytea null,
    TokenState integer not null default 0,
    T0 timestamp not null,
    Expires timestamp not null
)

create table DIGID_SERVICE_ENDPOINT (
    ID serial primary key,
    DomainName text not null,
    ServiceName text not null,
    Endpoint text not null,
    T0 timestamp not null default (now() at time zone 'utc')
)
